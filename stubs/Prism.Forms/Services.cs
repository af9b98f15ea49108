// Stand-in for Prism.Services: page dialogs through the main page's DisplayAlert and
// DisplayActionSheet; Prism.Services.Dialogs' service only as a type to inject.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IActionSheetButton
    {
        bool IsCancel { get; }
        bool IsDestroy { get; }
        string Text { get; }
        Action Action { get; }
    }

    public class ActionSheetButton : IActionSheetButton
    {
        public bool IsCancel { get; private set; }
        public bool IsDestroy { get; private set; }
        public string Text { get; private set; }
        public Action Action { get; private set; }

        public static IActionSheetButton CreateButton(string text, Action action) => new ActionSheetButton { Text = text, Action = action };

        public static IActionSheetButton CreateCancelButton(string text, Action action = null) => new ActionSheetButton { Text = text, Action = action, IsCancel = true };
    }

    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
        Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons);
    }

    public class PageDialogService : IPageDialogService
    {
        static Page MainPage => Application.Current.MainPage;

        public Task DisplayAlertAsync(string title, string message, string cancelButton) => MainPage.DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            MainPage.DisplayAlert(title, message, acceptButton, cancelButton);

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons) =>
            MainPage.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);

        public async Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons)
        {
            var cancel = buttons.FirstOrDefault(b => b.IsCancel);
            var destroy = buttons.FirstOrDefault(b => b.IsDestroy);
            var others = buttons.Where(b => !b.IsCancel && !b.IsDestroy).Select(b => b.Text).ToArray();
            var pressed = await DisplayActionSheetAsync(title, cancel?.Text, destroy?.Text, others);
            buttons.FirstOrDefault(b => b.Text == pressed)?.Action?.Invoke();
        }
    }
}

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Empty in this stub, so it can only be injected. Prism's IDialogService declares ShowDialog
    /// to open a registered dialog by name.
    /// </summary>
    public interface IDialogService
    {
    }

    public class DialogService : IDialogService
    {
    }
}
