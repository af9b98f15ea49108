/*
 * Stores the primary color under the "PrimaryColor" resource key as the raw, unparsed string, on
 * the calling thread.
 */
using Xamarin.Forms;

namespace TalviTix.Services
{
    public class ConfigurationService
    {
        public void SetConfiguration(string primaryColor)
        {
            var app = Prism.PrismApplicationBase.Current;
            app.Resources["PrimaryColor"] = primaryColor;
        }
    }
}
