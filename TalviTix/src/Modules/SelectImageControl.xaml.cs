/*
 * Lets the user pick one image option from a ControlViewModel's data items, either by tapping an
 * item or through a picker. Either path clears the control's required-field warning.
 */
using System;
using TalviTix.Core.ViewModels.Domain;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Modules
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectImageControl : ContentView
    {
        /// <summary>
        /// The passed view model becomes the binding context, so the XAML bindings and both
        /// handlers read this same control.
        /// </summary>
        public SelectImageControl(ControlViewModel controlItem)
        {
            InitializeComponent();
            this.BindingContext = controlItem;
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            DataViewModel senderData = ((View)sender).BindingContext as DataViewModel;
            ControlViewModel currentControl = (ControlViewModel)this.BindingContext;

            // On a read-only control, taps change neither the selection nor the value.
            if (!currentControl.IsReadOnly)
            {
                // Every item is cleared before the tapped one is set, so at most one item stays
                // selected.
                foreach (DataViewModel item in currentControl.Data)
                {
                    item.IsSelected = false;
                }

                senderData.IsSelected = true;
                currentControl.CurrentValue = senderData.Value;
                currentControl.ShowRequired = false;
            }
        }

        void ExtendedPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            ControlViewModel control = (ControlViewModel)this.BindingContext;

            // The warning is cleared only when the control is required.
            if (control.Required)
            {
                control.ShowRequired = false;
            }
        }
    }
}
