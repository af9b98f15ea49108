// Stand-in for Prism.Forms' application base: builds the container, registers Prism's own
// services and the application's types, wires the view-model locator and creates pages for
// navigation, each with its own navigation service.
using System;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        readonly IPlatformInitializer platformInitializer;

        protected PrismApplicationBase(IPlatformInitializer platformInitializer = null)
        {
            this.platformInitializer = platformInitializer;
            InitializeInternal();
        }

        public IContainerProvider Container { get; private set; }

        protected INavigationService NavigationService { get; set; }

        void InitializeInternal()
        {
            var container = CreateContainerExtension();
            Container = container;
            // Only the container itself, the event aggregator, page dialogs, an empty dialog
            // service and navigation are registered here. Prism.Forms also registers more services
            // of its own, such as the module manager and the device service.
            container.RegisterInstance(typeof(IContainerProvider), container);
            container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            container.RegisterSingleton(typeof(IPageDialogService), typeof(PageDialogService));
            container.RegisterSingleton(typeof(Services.Dialogs.IDialogService), typeof(Services.Dialogs.DialogService));
            container.RegisterFactory(typeof(INavigationService), GetNavigationService);
            platformInitializer?.RegisterTypes(container);
            RegisterTypes(container);
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, type) =>
            {
                var navigationService = CurrentNavigationService ?? CreateNavigationService();
                navigationService.Page = view as Page;
                return ResolveWith(navigationService, type);
            });
            NavigationService = CreateNavigationService();
            ModalPopped += (sender, e) => PageNavigationService.OnSystemBack(e.Modal);
            OnInitialized();
        }

        PageNavigationService CreateNavigationService() => new PageNavigationService(CreatePage);

        object ResolveWith(PageNavigationService navigationService, Type type)
        {
            var previous = CurrentNavigationService;
            CurrentNavigationService = navigationService;
            try { return Container.Resolve(type); }
            finally { CurrentNavigationService = previous; }
        }

        /// <summary>
        /// The navigation service handed to whatever the container builds for the page being
        /// created; the application's own service otherwise.
        /// </summary>
        PageNavigationService CurrentNavigationService { get; set; }

        INavigationService GetNavigationService() => CurrentNavigationService ?? CreateNavigationService();

        Page CreatePage(string name)
        {
            var navigationService = CreateNavigationService();
            var page = (Page)ResolveWith(navigationService, PageNavigationRegistry.GetPageType(name));
            navigationService.Page = page;
            if (page.BindingContext == null)
                page.BindingContext = ViewModelLocationProvider.CreateViewModel(page);
            if (page is NavigationPage navigationPage)
                navigationPage.Popped += (sender, e) => PageNavigationService.OnSystemBack(e.Page);
            return page;
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
