/*
 * Popup page code-behind that builds its compiled XAML layout and keeps content within the iOS
 * safe area.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace TalviTix.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TicketQrPage : Rg.Plugins.Popup.Pages.PopupPage
  {
    public TicketQrPage()
    {
      InitializeComponent();
      // Pads content away from notch and home-indicator regions; other platforms ignore this
      // iOS-only setting.
      this.On<iOS>().SetUseSafeArea(true);
    }

  }
}
