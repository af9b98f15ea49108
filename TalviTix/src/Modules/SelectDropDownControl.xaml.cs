/*
 * Hosts one form control's drop-down, bound to the given view model, and hides that field's
 * required warning once a selection is made, but only when the field is marked required.
 */
using TalviTix.Core.ViewModels.Domain;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Modules
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDropDownControl : ContentView
    {
        public SelectDropDownControl(ControlViewModel controlItem)
        {
            InitializeComponent();
            BindingContext = controlItem;
        }

        private void ExtendedPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast throws if BindingContext has been replaced with anything other than a
            // ControlViewModel.
            ControlViewModel viewModel = (ControlViewModel)BindingContext;
            if(viewModel.Required == true)
            {
                viewModel.ShowRequired = false;
            }
        }  
    }
}
