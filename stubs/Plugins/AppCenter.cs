// Stand-in for Microsoft.AppCenter (Analytics, Crashes): the AppCenter service is not reached;
// the start and each tracked error are written to the standard error stream.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine($"[AppCenter] started ({services.Length} services)");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Console.Error.WriteLine($"[AppCenter] error: {exception.GetType().Name}: {exception.Message}");
        }
    }
}
