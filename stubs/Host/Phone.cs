// The phone stand-in: starts the app as the platform does, lists what the current page shows
// (numbered) in place of a screen, and takes taps, typing, back, menu and dialog answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TalviTix.Host
{
    public class Phone
    {
        public class Item
        {
            public string Text;
            public Action<string> Act;
            public override string ToString() => Text;
        }

        readonly List<object> dialogs = new List<object>();
        readonly HashSet<Label> named = new HashSet<Label>();
        readonly HashSet<ScrollView> scrolls = new HashSet<ScrollView>();

        public MainLoop Loop { get; } = new MainLoop();
        public App App { get; private set; }
        public HostContext Context { get; } = new HostContext();
        public List<Item> Items { get; } = new List<Item>();

        /// <summary>
        /// Does what the phone's platform project does: platform services, then the app, then its
        /// start.
        /// </summary>
        public Phone Start()
        {
            SynchronizationContext.SetSynchronizationContext(Loop);
            Device.PlatformServices = new HostPlatformServices(Loop);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => dialogs.Add(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => dialogs.Add(sheet));
            Loop.WaitingOnUser = () => dialogs.Count > 0;
            App.Context = Context;
            App = new App(new HostInitializer());
            Application.Current = App;
            App.SendStart();
            Settle();
            return this;
        }

        public void Stop()
        {
            App.SendSleep();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        /// <summary>
        /// Runs the main loop until the app is idle; pages that appeared are enabled as a renderer
        /// would (which lets their alerts through) and run again.
        /// </summary>
        public void Settle()
        {
            do Loop.RunUntilIdle(); while (EnablePlatform(App.MainPage) | App.MainPage.Navigation.ModalStack.Aggregate(false, (a, p) => EnablePlatform(p) | a));
            Collect();
        }

        bool EnablePlatform(Element element)
        {
            if (element == null) return false;
            // As a renderer does, a scroll view reports each requested scroll done.
            if (element is ScrollView scroll && scrolls.Add(scroll))
                ((IScrollViewController)scroll).ScrollToRequested += (sender, e) => ((IScrollViewController)scroll).SendScrollFinished();
            var changed = ((IElementController)element).LogicalChildren.ToList().Aggregate(false, (a, c) => EnablePlatform(c) | a);
            if (element is NavigationPage navigation)
                changed = navigation.Navigation.NavigationStack.Aggregate(changed, (a, p) => EnablePlatform(p) | a);
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
                return true;
            }
            return changed;
        }

        public Page CurrentPage
        {
            get
            {
                Page page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
                while (true)
                {
                    if (page is MasterDetailPage master && !master.IsPresented) page = master.Detail;
                    else if (page is NavigationPage navigation) page = navigation.CurrentPage;
                    else return page;
                }
            }
        }

        void Collect()
        {
            Items.Clear();
            named.Clear();
            var root = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
            Walk(root);
            if (dialogs.FirstOrDefault() is AlertArguments alert)
                Add($"ALERT {alert.Title}: {alert.Message} [{string.Join("] [", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]", null);
            if (dialogs.FirstOrDefault() is ActionSheetArguments sheet)
                Add($"ACTION SHEET {sheet.Title}: [{string.Join("] [", new[] { sheet.Destruction }.Concat(sheet.Buttons).Concat(new[] { sheet.Cancel }).Where(b => b != null))}]", null);
        }

        public string Screen()
        {
            var lines = new List<string> { $"--- {CurrentPage.GetType().Name} ---" };
            lines.AddRange(Items.Select((item, i) => item.Act == null && item.Text.StartsWith("ALERT") || item.Text.StartsWith("ACTION SHEET") ? item.Text : $"{i + 1}. {item.Text}"));
            return string.Join(Environment.NewLine, lines);
        }

        void Add(string text, Action<string> act) => Items.Add(new Item { Text = text, Act = act });

        static string Text(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static TapGestureRecognizer Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        static string TextInside(Element element) => string.Join(" ", Descendants(element).OfType<Label>().Where(l => l.IsVisible).Select(Text).Where(t => !string.IsNullOrEmpty(t)));

        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        void Walk(Element element)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.HeightRequest == 0)) return;
            switch (element)
            {
                case MasterDetailPage master:
                    // Only the master or the detail is listed, chosen by IsPresented, whereas a
                    // tablet in split mode can show both at once.
                    Walk(master.IsPresented ? master.Master : master.Detail);
                    return;
                case NavigationPage navigation:
                    Walk(navigation.CurrentPage);
                    return;
                case Page page:
                    if (!string.IsNullOrEmpty(page.Title)) Add($"[{page.Title}]", null);
                    foreach (var tool in page.ToolbarItems) Add($"Toolbar: {tool.Text}", _ => ((IMenuItemController)tool).Activate());
                    if (page is ContentPage content) Walk(content.Content);
                    return;
                case View view when Tap(view) != null && !(view is Label) && !(view is Image):
                    // A row of text is one tap; a card with its own buttons is a tap and its parts.
                    var parts = Descendants(view).Any(d => d is Button || d is ImageButton || d is InputView);
                    var pictures = Descendants(view).OfType<Image>().Where(i => i.IsVisible && i.Source is UriImageSource).Select(i => ((UriImageSource)i.Source).Uri.Segments.Last()).ToList();
                    Add(parts ? "Tap: card" : $"Tap: {TextInside(view)}{(pictures.Count > 0 ? $" ({string.Join(", ", pictures)})" : "")}", _ => Tap(view).SendTapped(view));
                    if (!parts) return;
                    break;
                case Label label when named.Contains(label):
                    return;
                case Label label:
                    var text = Text(label);
                    if (Tap(label) != null) Add($"Tap: {text}", _ => Tap(label).SendTapped(label));
                    else if (!string.IsNullOrEmpty(text)) Add(text, null);
                    return;
                case Button button:
                    Add($"Button: {button.Text ?? button.ImageSource?.ToString()}", _ => button.SendClicked());
                    return;
                case ImageButton imageButton:
                    Add($"ImageButton: {imageButton.Source}", _ => imageButton.SendClicked());
                    return;
                case Image image:
                    var source = image.Source is UriImageSource uri ? uri.Uri.ToString() : image.Source is FileImageSource file ? file.File : null;
                    if (Tap(image) != null) Add($"Tap image: {source}", _ => Tap(image).SendTapped(image));
                    else if (source != null) Add($"Image: {source}", null);
                    return;
                case SearchBar search:
                    Add($"Search [{search.Placeholder}]: {search.Text}", typed => search.Text = typed);
                    return;
                case Entry entry:
                    Add($"Entry [{entry.Placeholder}]: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}{(entry.IsEnabled ? "" : " (disabled)")}", typed => Type(entry, typed));
                    return;
                case Picker picker:
                    var names = (picker.ItemsSource?.Cast<object>() ?? picker.Items).Select(i => picker.ItemDisplayBinding != null ? ItemName(picker, i) : i?.ToString()).ToList();
                    Add($"Picker [{picker.Title}]: {(picker.SelectedIndex >= 0 ? names[picker.SelectedIndex] : "")} ({string.Join(", ", names)}){(picker.IsEnabled ? "" : " (disabled)")}",
                        typed => picker.SelectedIndex = names.FindIndex(n => string.Equals(n, typed, StringComparison.OrdinalIgnoreCase)));
                    return;
                case Switch toggle:
                    Add($"Switch: {(toggle.IsToggled ? "on" : "off")}", _ => { if (toggle.IsEnabled) toggle.IsToggled = !toggle.IsToggled; });
                    return;
                case CheckBox check:
                    // The label beside it in its grid row names it.
                    var name = (check.Parent as Grid)?.Children.OfType<Label>().FirstOrDefault(l => Grid.GetRow(l) == Grid.GetRow(check));
                    if (name != null) named.Add(name);
                    Add($"CheckBox: [{(check.IsChecked ? "x" : " ")}] {name?.Text}{(check.IsEnabled ? "" : " (disabled)")}", _ => { if (check.IsEnabled) check.IsChecked = !check.IsChecked; });
                    return;
                case StackLayout stack when stack.Children.Count > 1 && stack.Children.All(c => c is Label l && Tap(l) == null):
                    var texts = stack.Children.Where(c => c.IsVisible).Select(c => Text((Label)c)).Where(t => !string.IsNullOrEmpty(t)).ToList();
                    if (texts.Count > 0) Add(string.Join(": ", texts), null);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) Add("(busy)", null);
                    return;
                case ListView list:
                    WalkList(list);
                    return;
                case SwipeView swipe:
                    Walk(swipe.Content);
                    foreach (var swipeItem in swipe.RightItems.OfType<SwipeItem>())
                        Add($"Swipe: {swipeItem.Text}", _ => ((IMenuItemController)swipeItem).Activate());
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child);
        }

        static string ItemName(Picker picker, object item)
        {
            var label = new Label { BindingContext = item };
            label.SetBinding(Label.TextProperty, ((Binding)picker.ItemDisplayBinding).Path);
            return label.Text;
        }

        void WalkList(ListView list)
        {
            if (list.IsPullToRefreshEnabled) Add("List (pull to refresh)", _ => list.BeginRefresh());
            if (((IListViewController)list).HeaderElement is Element header) Walk(header);
            var items = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                foreach (var group in list.ItemsSource ?? new object[0])
                {
                    var groupHeader = new Label { BindingContext = group };
                    groupHeader.SetBinding(Label.TextProperty, ((Binding)list.GroupDisplayBinding).Path);
                    Add($"== {groupHeader.Text}", null);
                    foreach (var item in (IEnumerable)group)
                    {
                        var cell = (Cell)list.ItemTemplate.CreateContent();
                        cell.BindingContext = item;
                        WalkCell(cell);
                    }
                }
            }
            else
            {
                foreach (Cell cell in items) WalkCell(cell);
            }
            if (((IListViewController)list).FooterElement is Element footer) Walk(footer);
        }

        void WalkCell(Cell cell)
        {
            if (cell is ViewCell viewCell) Walk(viewCell.View);
            foreach (var action in cell.ContextActions)
                Add($"Action: {action.Text}", _ => ((IMenuItemController)action).Activate());
        }

        /// <summary>
        /// Typing: the entry gets the focus, takes the text, then loses the focus (the next field
        /// is touched); a tap on the entry with no text presses return.
        /// </summary>
        static void Type(Entry entry, string typed)
        {
            if (!entry.IsEnabled) return;
            if (typed == null) { entry.SendCompleted(); return; }
            ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            // The whole text arrives in one assignment, so TextChanged fires once, unlike a phone
            // keyboard, where the entry renderer updates Text and raises TextChanged for each
            // keystroke.
            entry.Text = typed;
            ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        /// <summary>
        /// One command: N, N text, back, menu, or the button text of the alert or action sheet
        /// shown. Returns false when the command was not understood.
        /// </summary>
        public bool Do(string command)
        {
            var typing = command.TrimStart();
            command = command.Trim();
            var understood = true;
            var dialog = dialogs.FirstOrDefault();
            if (dialog is AlertArguments alert && (command == alert.Accept || command == alert.Cancel))
            {
                dialogs.Remove(alert);
                alert.SetResult(command == alert.Accept);
            }
            else if (dialog is ActionSheetArguments sheet && (command == sheet.Cancel || command == sheet.Destruction || sheet.Buttons.Contains(command)))
            {
                dialogs.Remove(sheet);
                sheet.SetResult(command);
            }
            else if (dialog != null)
            {
                // An alert or action sheet takes only its own buttons.
                understood = false;
            }
            else if (command == "back")
            {
                var top = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
                // When neither the top page nor a modal pop takes the press, nothing happens here,
                // unlike Android, where an unhandled back press closes the activity and sends the
                // app to sleep.
                if (!top.SendBackButtonPressed() && App.MainPage.Navigation.ModalStack.Count > 0)
                    App.MainPage.Navigation.PopModalAsync();
            }
            else if (command == "menu" && App.MainPage is MasterDetailPage master)
            {
                master.IsPresented = !master.IsPresented;
            }
            else
            {
                var space = typing.IndexOf(' ');
                var number = space < 0 ? command : typing.Substring(0, space);
                understood = int.TryParse(number, out var n) && n >= 1 && n <= Items.Count && Items[n - 1].Act != null;
                if (understood) Items[n - 1].Act(space < 0 ? null : typing.Substring(space + 1).TrimEnd('\r', '\n'));
            }
            Settle();
            return understood;
        }
    }
}
