/*
 * Reports whether the device has internet access.
 */
using TalviTix.Infrastructure.Interfaces.Services;
using Xamarin.Essentials;

namespace TalviTix.Services
{
    public class NetworkService : INetworkService
    {
        public bool IsNetworkAvailable
        {
            get
            {
                // Only NetworkAccess.Internet counts; ConstrainedInternet, Local, None and Unknown
                // all give false.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
