/*
 * Code-behind for a tickets page that takes its view model from the XAML binding context, keeps
 * iOS content within the safe area, and recolors the navigation bar from the PrimaryColor resource
 * each time it appears.
 */
using TalviTix.Core.ViewModels;
using TalviTix.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;

namespace TalviTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketsPage : ContentPage
    {
        private TicketsPageViewModel viewModel;

        public TicketsPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which sets BindingContext from the XAML; before
            // that call the cast would yield null.
            viewModel = (TicketsPageViewModel)BindingContext;

            On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Set navigation bar color, since Inapp theme is vairable.
            var primaryColor = Color.FromHex(Application.Current.Resources["PrimaryColor"].ToString());
            this.SetNavigationBarColor(primaryColor);
        }
    }
}
