/*
 * Displays a control view model and lets the user remove its data items: the constructor binds the
 * view model, and the click handler hands the clicked item's data back to it for removal.
 */
using TalviTix.Extensions;
using TalviTix.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Modules
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectMultipleControl : ContentView
    {
        public SelectMultipleControl(Core.ViewModels.Domain.ControlViewModel controlItem)
        {
            InitializeComponent();

            BindingContext = controlItem;
        }

        private void RemoveData_Clicked(object sender, EventArgs e)
        {
            // The clicked view carries the data item it renders as its binding context, so that
            // context identifies which entry RemoveData drops.
            var data = (sender as Xamarin.Forms.View).BindingContext as Core.ViewModels.Domain.DataViewModel;
            (BindingContext as Core.ViewModels.Domain.ControlViewModel).RemoveData(data);
        }
    }
}
