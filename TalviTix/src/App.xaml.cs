/*
 * Sets up the Prism application on the DryIoc container. It registers services and repositories as
 * shared singletons, pairs each page with its view model for navigation, opens the splash page
 * once startup is done, and starts App Center analytics and crash reporting when the app starts.
 * Prism calls RegisterTypes before OnInitialized, so every registration already exists when the
 * first navigation resolves pages and services. The static Resolve gives code outside dependency
 * injection a way into the same container.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Xamarin.Forms.Xaml;
using TalviTix.Core.Interfaces;
using TalviTix.Core.ViewModels;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Repositories;
using TalviTix.Infrastructure.Services;
using TalviTix.Services;
using TalviTix.Views;
using Xamarin.Forms;

namespace TalviTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Passing a null initializer means no platform-specific types are added to the container.
        /// </summary>
        public App() : this(null) { }
        public App(IPlatformInitializer initializer) : base(initializer) { }

        public static Infrastructure.Interfaces.IContext Context { get; set; }

        /// <summary>
        /// Because this is async void, a failed navigation cannot be awaited by Prism, and the iOS
        /// gesture setting below runs only after the splash navigation finishes.
        /// </summary>
        protected override async void OnInitialized()
        {
            // Loads the XAML-declared application resources before any page is built, so pages can
            // use them.
            InitializeComponent();

            // An absolute navigation URI makes Prism replace the root page instead of pushing onto
            // a stack, so the splash page starts with no back history.
            await NavigationService.NavigateAsync("http://app.example/SplashPage");

            // Make this app able to scroll Xamarin pages and their webviews simultaneously (fix for iOS)
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Application.SetPanGestureRecognizerShouldRecognizeSimultaneously(this, true);
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The concrete ContextViewModel is registered as a singleton, so every view model that
            // injects it shares the same instance and its state.
            containerRegistry.RegisterSingleton<ContextViewModel>();
            containerRegistry.RegisterSingleton<IResourcesService, ResourcesService>();
            containerRegistry.RegisterSingleton<IJsonService, JsonService>();
            containerRegistry.RegisterSingleton<IFileService, FileService>();
            containerRegistry.RegisterSingleton<IMetricsService, MetricsService>();
            containerRegistry.RegisterSingleton<INetworkService, NetworkService>();
            containerRegistry.RegisterSingleton<IPermissionsService, PermissionsService>();
            containerRegistry.RegisterSingleton<IDeviceService, DeviceService>();
            containerRegistry.RegisterSingleton<ISecureStorageService, SecureStorageService>();
            containerRegistry.RegisterSingleton<IHttpClientService, HttpClientService>();
            containerRegistry.RegisterSingleton<IDialogService, DialogService>();
            containerRegistry.RegisterSingleton<ICameraService, CameraService>();
            containerRegistry.RegisterSingleton<IClientSettingsService, ClientSettingsService>();
            containerRegistry.RegisterSingleton<ISecurityRepository, SecurityRepository>();
            containerRegistry.RegisterSingleton<IDriverRepository, DriverRepository>();
            containerRegistry.RegisterSingleton<IClientRepository, ClientRepository>();
            containerRegistry.RegisterSingleton<ISettingsRepository, SettingsRepository>();
            containerRegistry.RegisterSingleton<ITicketsRepository, TicketsRepository>();

            // The page's type name becomes its navigation key, so navigating to "SplashPage"
            // builds SplashPage and binds it to SplashPageViewModel.
            containerRegistry.RegisterForNavigation<SplashPage, SplashPageViewModel>();
            containerRegistry.RegisterForNavigation<SignInPage, SignInPageViewModel>();
            containerRegistry.RegisterForNavigation<SignUpPage, SignUpPageViewModel>();
            // No view model type is given for this page or PopupNavigationPage.
            containerRegistry.RegisterForNavigation<RecoverPasswordPage>();
            containerRegistry.RegisterForNavigation<CallingCodesPage, CallingCodesPageViewModel>();
            containerRegistry.RegisterForNavigation<PopupNavigationPage>();
            containerRegistry.RegisterForNavigation<MasterPage, MasterPageViewModel>();
            containerRegistry.RegisterForNavigation<CustomNavigationPage, CustomNavigationPageViewModel>();
            containerRegistry.RegisterForNavigation<TicketsPage, TicketsPageViewModel>();
            containerRegistry.RegisterForNavigation<FilterTicketsPage, FilterTicketsPageViewModel>();
            containerRegistry.RegisterForNavigation<TicketQrPage, TicketQrPageViewModel>();
            containerRegistry.RegisterForNavigation<StepsPage, StepsPageViewModel>();
            // The key stays "ProfilePage" even though the view model is UserPageViewModel.
            containerRegistry.RegisterForNavigation<ProfilePage, UserPageViewModel>();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // The container is fully built by the time OnStart runs, so the static helper can
            // resolve the resources service here.
            IResourcesService rs = Resolve<IResourcesService>();
            string sAPPCENTER_IOS = rs.GetSetting("IOSAppCenterId");
            string sAPPCENTER_Android = rs.GetSetting("AndroidAppCenterId");

            // App Center reads one id per platform from this string; with ids A and B it becomes
            // "ios=A;android=B;".
            AppCenter.Start(
                    $"ios={sAPPCENTER_IOS};android={sAPPCENTER_Android};",
                    typeof(Analytics), typeof(Crashes));
        }

        public static T Resolve<T>()
        {
            // Application.Current is null before the app instance exists, and it may be a
            // non-Prism application, so the container is reached only after the type test;
            // otherwise the caller gets default, which is null for reference types.
            if (Current is PrismApplication)
                return ((PrismApplication)Current).Container.Resolve<T>();

            return default;
        }
    }
}
