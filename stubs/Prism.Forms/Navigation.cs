// Stand-in for Prism.Navigation: URI navigation over Xamarin.Forms pages (absolute URIs replace
// MainPage; relative segments go into a MasterDetailPage's detail, a NavigationPage's stack, or
// modally), with the view models' IInitialize, INavigationAware and IDestructible calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Prism also has Forward and Refresh modes; only Back and New exist and are ever set here.
    /// </summary>
    public enum NavigationMode { Back, New }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        object this[string key] { get; }
    }

    public class NavigationParameters : Dictionary<string, object>, INavigationParameters
    {
        public new object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }

    public static class NavigationParametersExtensions
    {
        internal const string NavigationModeKey = "__NavigationMode";

        public static NavigationMode GetNavigationMode(this INavigationParameters parameters) =>
            parameters[NavigationModeKey] is NavigationMode mode ? mode : NavigationMode.New;
    }

    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
    }

    public static class PageNavigationRegistry
    {
        static readonly Dictionary<string, Type> pages = new Dictionary<string, Type>();

        public static void Register(string name, Type pageType) => pages[name] = pageType;

        public static Type GetPageType(string name) =>
            pages.TryGetValue(name, out var type) ? type : throw new InvalidOperationException($"No page registered for navigation as '{name}'.");
    }

    /// <summary>
    /// The navigation service of one page (or of the application, when Page is null).
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        readonly Func<string, Page> createPage;

        public PageNavigationService(Func<string, Page> createPage)
        {
            this.createPage = createPage;
        }

        public Page Page { get; set; }

        static bool popping;

        /// <summary>
        /// A page the phone's back button removed (not this service): the same calls as GoBackAsync.
        /// </summary>
        public static void OnSystemBack(Page removed)
        {
            if (popping) return;
            var parameters = Copy(null, NavigationMode.Back);
            CallChain<INavigationAware>(removed, a => a.OnNavigatedFrom(parameters));
            Destroy(removed);
            var current = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;
            CallChain<INavigationAware>(current, a => a.OnNavigatedTo(parameters));
        }

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                parameters = Copy(parameters, NavigationMode.New);
                var uri = new Uri(name, UriKind.RelativeOrAbsolute);
                // Only slashes split the name, and no query string is read. A relative
                // "ViewA?id=3" is looked up as a page named "ViewA?id=3", and an absolute URI
                // loses its query through AbsolutePath. Prism instead adds such query pairs to the
                // parameters.
                var segments = (uri.IsAbsoluteUri ? uri.AbsolutePath : name).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                var pages = segments.Select(createPage).ToList();
                for (int i = 1; i < pages.Count; i++)
                    await AddChild(pages[i - 1], pages[i]);

                var from = uri.IsAbsoluteUri ? Application.Current.MainPage : Page;
                foreach (var page in pages)
                    Call<IInitialize>(page, a => a.Initialize(parameters));
                CallChain<INavigationAware>(from, a => a.OnNavigatedFrom(parameters));

                if (uri.IsAbsoluteUri)
                {
                    var old = Application.Current.MainPage;
                    var oldModals = old?.Navigation.ModalStack.ToList() ?? new List<Page>();
                    // A new main page leaves no modal page over it (the platform drops them).
                    popping = true;
                    try
                    {
                        foreach (var modal in oldModals)
                            await old.Navigation.PopModalAsync(false);
                    }
                    finally
                    {
                        popping = false;
                    }
                    Application.Current.MainPage = pages[0];
                    foreach (var removed in oldModals.Prepend(old).Where(p => p != null))
                        Destroy(removed);
                }
                else
                {
                    var navigationPage = Page?.Parent as NavigationPage;
                    if (useModalNavigation == true || navigationPage == null)
                        await Application.Current.MainPage.Navigation.PushModalAsync(pages[0], animated);
                    else
                        await navigationPage.PushAsync(pages[0], animated);
                }

                foreach (var page in pages)
                    Call<INavigationAware>(page, a => a.OnNavigatedTo(parameters));
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                parameters = Copy(parameters, NavigationMode.Back);
                var navigationPage = Page?.Parent as NavigationPage;
                var modals = Application.Current.MainPage.Navigation.ModalStack;
                Page removed;
                popping = true;
                if (useModalNavigation != true && navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
                {
                    removed = navigationPage.CurrentPage;
                    CallChain<INavigationAware>(removed, a => a.OnNavigatedFrom(parameters));
                    await navigationPage.PopAsync(animated);
                }
                else if (modals.Count > 0)
                {
                    removed = modals.Last();
                    CallChain<INavigationAware>(removed, a => a.OnNavigatedFrom(parameters));
                    await Application.Current.MainPage.Navigation.PopModalAsync(animated);
                }
                else
                {
                    return new NavigationResult { Exception = new InvalidOperationException("There is no page to go back to.") };
                }

                popping = false;
                Destroy(removed);
                var current = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;
                CallChain<INavigationAware>(current, a => a.OnNavigatedTo(parameters));
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
            finally
            {
                popping = false;
            }
        }

        static INavigationParameters Copy(INavigationParameters parameters, NavigationMode mode)
        {
            var copy = new NavigationParameters();
            if (parameters != null)
                foreach (var pair in parameters.Where(p => p.Key != NavigationParametersExtensions.NavigationModeKey))
                    copy.Add(pair.Key, pair.Value);
            // The mode is stored as an ordinary entry, so enumerating or counting the parameters
            // shows it too, where Prism keeps it apart from the caller's keys.
            copy.Add(NavigationParametersExtensions.NavigationModeKey, mode);
            return copy;
        }

        static async Task AddChild(Page parent, Page child)
        {
            switch (parent)
            {
                case MasterDetailPage master:
                    master.Detail = child;
                    break;
                case NavigationPage navigation:
                    await navigation.PushAsync(child, false);
                    break;
                default:
                    await parent.Navigation.PushModalAsync(child, false);
                    break;
            }
        }

        static void Call<T>(Page page, Action<T> action) where T : class
        {
            if (page?.BindingContext is T aware) action(aware);
        }

        /// <summary>
        /// Calls the page and the pages it shows (a master's detail, a navigation page's current
        /// page).
        /// </summary>
        static void CallChain<T>(Page page, Action<T> action) where T : class
        {
            Call(page, action);
            if (page is MasterDetailPage master) CallChain(master.Detail, action);
            if (page is NavigationPage navigation) CallChain(navigation.CurrentPage, action);
        }

        static void Destroy(Page page)
        {
            if (page is MasterDetailPage master) Destroy(master.Detail);
            if (page is NavigationPage navigation)
                foreach (var child in navigation.Navigation.NavigationStack.ToList()) Destroy(child);
            Call<IDestructible>(page, d => d.Destroy());
        }
    }
}
