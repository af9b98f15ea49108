/*
 * Code-behind for a Xamarin.Forms page whose content is defined in build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            // Creates the XAML-declared elements, so named controls exist only after this call.
            InitializeComponent();
        }
    }
}
