/*
 * Xamarin.Forms page whose constructor builds its layout from paired XAML markup.
 */
using Xamarin.Forms;

namespace TalviTix.Views
{
    public partial class FilterTicketsPage : ContentPage
    {
        public FilterTicketsPage()
        {
            InitializeComponent();
        }
    }
}
