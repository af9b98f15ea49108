/*
 * Backs IResourcesService. GetResource reads AppResources. GetSetting parses the embedded
 * settings.json once into a static JObject and serves keys from it. The preference methods store
 * any value as JSON text under its key in Xamarin.Essentials Preferences.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Resources;
using Xamarin.Essentials;

namespace TalviTix.Infrastructure.Services
{
    /// <summary>
    /// Strings from AppResources, settings from the settings.json shipped in this assembly, and
    /// small values kept in the phone's preferences as JSON.
    /// </summary>
    public class ResourcesService : IResourcesService
    {
        static JObject settings;

        public string GetResource(string key)
        {
            return AppResources.ResourceManager.GetString(key);
        }

        public string GetSetting(string key)
        {
            if (settings == null)
            {
                using (var stream = typeof(ResourcesService).Assembly.GetManifestResourceStream("TalviTix.Infrastructure.Resources.settings.json"))
                using (var reader = new StreamReader(stream))
                {
                    settings = JObject.Parse(reader.ReadToEnd());
                }
            }

            // A key missing from settings.json gives null.
            return (string)settings[key];
        }

        public void AddOrUpdateValue<T>(string key, T value)
        {
            Preferences.Set(key, JsonConvert.SerializeObject(value));
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            var json = Preferences.Get(key, null);
            // Example: AddOrUpdateValue("count", 3) stores the text 3, and
            // GetValueOrDefault("count", 0) parses it back to 3; a key that was never set returns
            // the default.
            return json == null ? defaultValue : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
