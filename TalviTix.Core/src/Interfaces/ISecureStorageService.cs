/*
 * Declares async, typed getting and setting of values under string keys, plus removal.
 */
using System.Threading.Tasks;

namespace TalviTix.Core.Interfaces
{
    public interface ISecureStorageService
    {
        Task<T> GetAsync<T>(string key);
        Task SetAsync<T>(T content, string key);
        void Remove(string key);
    }
}
