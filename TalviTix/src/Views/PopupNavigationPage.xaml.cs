/*
 * Defines a Xamarin.Forms navigation page whose content is loaded from its XAML, created either
 * empty or around an initial root page.
 */
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace TalviTix.Views
{
    public partial class PopupNavigationPage : NavigationPage
    {
        public PopupNavigationPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base constructor pushes root as the stack's first page before InitializeComponent
        /// applies the XAML.
        /// </summary>
        public PopupNavigationPage(Page root) : base(root)
        {
            InitializeComponent();
        }
    }
}
