/*
 * Keeps this navigation page's view model pointed at the navigation service of whichever page is
 * currently shown, and lets callers suppress size-allocation passes through IgnoreLayoutChange.
 */
using Xamarin.Forms;
using TalviTix.Core.ViewModels;
using System.ComponentModel;

namespace TalviTix.Views
{
    public partial class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage()
        {
            InitializeComponent();

            PropertyChanged += MainNavigationPage_PropertyChanged;
        }

        public CustomNavigationPage(Page page) : base(page)
        {
            InitializeComponent();

            PropertyChanged += MainNavigationPage_PropertyChanged;
        }

        public bool IgnoreLayoutChange { get; set; }

        void MainNavigationPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == CurrentPageProperty.PropertyName)
            {
                var viewModelBase = CurrentPage.BindingContext as ViewModelBase;
                // The handoff runs only when the new page's context is a ViewModelBase and this
                // page has a context; a null BindingContext passes the cast and is skipped by the
                // check.
                var bindingContext = (CustomNavigationPageViewModel)BindingContext;
                if(viewModelBase != null && bindingContext != null)
                {
                    bindingContext.NavigationService = viewModelBase.NavigationService;
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // While IgnoreLayoutChange is true, the base layout pass for the new width and height
            // is skipped.
            if(!IgnoreLayoutChange)
                base.OnSizeAllocated(width, height);
        }
    }
}
