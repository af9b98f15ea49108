/*
 * Replaces an application-wide color resource, parsing a hex string such as "#FF0000" into a
 * Color.
 */
using TalviTix.Core.Interfaces;
using Prism;
using Prism.Ioc;
using Prism.DryIoc;
using Prism.Mvvm;
using Xamarin.Forms;
using Prism.Events;

namespace TalviTix.Services
{
    public class ClientSettingsService : IClientSettingsService
    {
        public void SetSettingColor(string key, string color)
        {
            // The change is posted to the main thread, so the method can be called from any
            // thread; the resource changes later, not before the method returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                var app = Prism.PrismApplicationBase.Current;
                app.Resources[key] = Color.FromHex(color);
            });
        }
    }
}
