/*
 * Declares a single operation that stores a color string under a setting key.
 */
namespace TalviTix.Core.Interfaces
{
    public interface IClientSettingsService
    {
        void SetSettingColor(string key, string color);
    }
}
