/*
 * Code-behind for the calling-codes page, which only loads its XAML-defined layout.
 */
using Xamarin.Forms;

namespace TalviTix.Views
{
    public partial class CallingCodesPage : ContentPage
    {
        public CallingCodesPage()
        {
            InitializeComponent();
        }
    }
}
