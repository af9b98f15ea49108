/*
 * Keeps objects in the platform's secure storage as JSON text, serialized by Newtonsoft.Json on
 * write and deserialized into the requested type on read.
 */
using Newtonsoft.Json;
using TalviTix.Core.Interfaces;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TalviTix.Services
{
    public class SecureStorageService : ISecureStorageService
    {
        public async Task<T> GetAsync<T>(string key)
        {
            return JsonConvert.DeserializeObject<T>(await SecureStorage.GetAsync(key));
        }

        public void Remove(string key)
        {
            SecureStorage.Remove(key);
        }

        /// <summary>
        /// The arguments are content first and key second, the reverse of the order
        /// SecureStorage.SetAsync takes.
        /// </summary>
        public async Task SetAsync<T>(T content, string key)
        {
            await SecureStorage.SetAsync(key, JsonConvert.SerializeObject(content));
        }
    }
}
