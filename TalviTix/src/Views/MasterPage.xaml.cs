/*
 * Master-detail page built from XAML that is compiled at build time and loaded by the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace TalviTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterPage : MasterDetailPage
    {
		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		public MasterPage()
		{
			InitializeComponent();
        }
    }
}
