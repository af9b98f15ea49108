/*
 * Stores each value as a JSON file, named by the caller, in FileSystem.AppDataDirectory; the file
 * work runs synchronously and the methods return completed tasks. LoadFile throws when the file is
 * absent, so FileExists is the check to make first. Only DeleteFile can point at another folder,
 * and File.Delete ignores a missing file.
 */
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TalviTix.Infrastructure.Interfaces.Services;
using Xamarin.Essentials;

namespace TalviTix.Services
{
    /// <summary>
    /// Keeps values as JSON files in the app's data folder.
    /// </summary>
    public class FileService : IFileService
    {
        static string GetPath(string fileName, string folder = null)
        {
            return Path.Combine(folder ?? FileSystem.AppDataDirectory, fileName);
        }

        public Task<bool> FileExists(string fileName)
        {
            return Task.FromResult(File.Exists(GetPath(fileName)));
        }

        public Task SaveFile<T>(string fileName, T content)
        {
            File.WriteAllText(GetPath(fileName), JsonConvert.SerializeObject(content));
            return Task.CompletedTask;
        }

        public Task<T> LoadFile<T>(string fileName)
        {
            return Task.FromResult(JsonConvert.DeserializeObject<T>(File.ReadAllText(GetPath(fileName))));
        }

        public Task DeleteFile(string fileName, string folder = null)
        {
            File.Delete(GetPath(fileName, folder));
            return Task.CompletedTask;
        }
    }
}
