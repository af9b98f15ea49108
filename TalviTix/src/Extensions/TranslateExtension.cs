/*
 * A XAML markup extension that returns the AppResources string stored under the key in Text.
 */
using System;
using TalviTix.Infrastructure.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Extensions
{
    /// <summary>
    /// ContentProperty lets XAML give the key without writing Text= explicitly.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                // A null key yields null, and a key that is missing from the resources also makes
                // GetString return null.
                if (Text == null)
                    return null;

                return AppResources.ResourceManager.GetString(Text);
            }
            catch (Exception)
            {
                // If the lookup throws, the key itself is shown as the text.
                return Text;
            }
        }
    }
}
