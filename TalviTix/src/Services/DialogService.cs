/*
 * Passes alerts and action sheets through to Prism's page dialog service, supplying default button
 * labels, and shows or hides a progress dialog through App.Context.
 */
using Prism.Services;
using TalviTix.Core.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TalviTix.Services
{
    public class DialogService : IDialogService
    {
        private readonly IPageDialogService pageDialogService;

        public DialogService(IPageDialogService pageDialogService)
        {
            this.pageDialogService = pageDialogService;
        }

        /// <summary>
        /// Returns the label of the pressed button, as reported by Prism's dialog service.
        /// </summary>
        public async Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
        {
            return await pageDialogService.DisplayActionSheetAsync(title, cancelButton, destroyButton, otherButtons);
        }

        public async Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons)
        {
            await pageDialogService.DisplayActionSheetAsync(title, buttons);
        }

        public async Task DisplayAlertAsync(string title, string message, string cancelButton = "Ok")
        {
            await pageDialogService.DisplayAlertAsync(title, message, cancelButton);
        }

        /// <summary>
        /// Returns true when the accept button is pressed and false for cancel.
        /// </summary>
        public async Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton = "Cancel")
        {
            return await pageDialogService.DisplayAlertAsync(title, message, acceptButton, cancelButton);
        }

        /// <summary>
        /// No count of open dialogs is kept here, and each call goes straight to App.Context, so
        /// callers must pair each show with a hide themselves.
        /// </summary>
        public void ShowProgress(string message = "Loading, please wait...")
        {
            App.Context.ShowProgressDialog(message);
        }

        public void HideProgress()
        {
            App.Context.HideProgressDialog();
        }
    }
}
