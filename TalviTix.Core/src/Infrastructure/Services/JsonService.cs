using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TalviTix.Infrastructure.Interfaces.Services;

namespace TalviTix.Infrastructure.Services
{
    public class JsonService : IJsonService
    {
        /// <summary>
        /// Reads the response body as JSON into T; an empty body gives default(T).
        /// </summary>
        public async Task<T> GetSerializedResponse<T>(HttpResponseMessage response)
        {
            var json = await response.Content.ReadAsStringAsync();
            return string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
