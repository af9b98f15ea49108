/*
 * Declares user dialogs: alerts, action sheets with string or Prism button choices, and a progress
 * indicator shown and hidden by separate calls.
 */
using System.Threading.Tasks;

namespace TalviTix.Core.Interfaces
{
    public interface IDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton = "OK");
        void ShowProgress(string message = "Loading, please wait...");
        /// <summary>
        /// Two-button alert overload whose bool result reports which button the user chose.
        /// </summary>
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton = "Cancel");
        /// <summary>
        /// Counterpart to ShowProgress, which declares no return value.
        /// </summary>
        void HideProgress();
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
        Task DisplayActionSheetAsync(string title, params Prism.Services.IActionSheetButton[] buttons);

    }
}
