using System;
using TalviTix.Infrastructure.Interfaces.Services;
using Xamarin.Forms;

namespace TalviTix.Services
{
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// Opens the URI in the phone's browser or viewer.
        /// </summary>
        public void OpenUri(Uri uri)
        {
            Device.OpenUri(uri);
        }
    }
}
