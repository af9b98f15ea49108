// Stand-in for Xamarin.Essentials' platform half: the phone's storage is files under a data
// folder (TALVITIX_DATA, else talvitix-data in the temp folder), and the phone is online.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        /// <summary>
        /// Fixed at Internet here; Xamarin.Essentials reports the device's actual connection.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("TALVITIX_DATA") ?? Path.Combine(Path.GetTempPath(), "talvitix-data");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }

    /// <summary>
    /// A string dictionary kept as JSON in one file of the data folder.
    /// </summary>
    class Store
    {
        readonly string fileName;

        public Store(string fileName) => this.fileName = fileName;

        string FilePath => Path.Combine(FileSystem.AppDataDirectory, fileName);

        Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public string Get(string key) => Load().TryGetValue(key, out var value) ? value : null;

        public void Set(string key, string value)
        {
            var values = Load();
            if (value == null) values.Remove(key); else values[key] = value;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }
    }

    public static class Preferences
    {
        static readonly Store store = new Store("preferences.json");

        public static string Get(string key, string defaultValue) => store.Get(key) ?? defaultValue;

        public static void Set(string key, string value) => store.Set(key, value);
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are written as plain JSON to a file here, whereas Xamarin.Essentials keeps secure
        /// storage in the platform's Keychain or Keystore-backed encrypted storage.
        /// </summary>
        static readonly Store store = new Store("secure-storage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var had = store.Get(key) != null;
            store.Set(key, null);
            return had;
        }
    }
}
