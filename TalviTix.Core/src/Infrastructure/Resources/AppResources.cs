/*
 * Exposes the app's strings through one ResourceManager, created on first use from the embedded
 * resource name. Each property fetches the string named after itself, for the current UI culture.
 */
using System.Resources;

namespace TalviTix.Infrastructure.Resources
{
    /// <summary>
    /// The app's strings, from AppResources.resx.
    /// </summary>
    public class AppResources
    {
        static ResourceManager resourceManager;

        public static ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new ResourceManager("TalviTix.Infrastructure.Resources.AppResources", typeof(AppResources).Assembly));

        public static string DeleteText => ResourceManager.GetString(nameof(DeleteText));

        public static string EditText => ResourceManager.GetString(nameof(EditText));

        public static string ViewText => ResourceManager.GetString(nameof(ViewText));
    }
}
