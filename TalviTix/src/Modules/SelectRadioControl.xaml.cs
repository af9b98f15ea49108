/*
 * Hosts one ControlViewModel behind a switch, whose toggle stores the selection as text and
 * updates the required-field warning.
 */
using TalviTix.Core.ViewModels.Domain;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Modules
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectRadioControl : ContentView
    {
        public SelectRadioControl(ControlViewModel controlItem)
        {
            InitializeComponent();
            BindingContext = controlItem;
        }

        private void CtrlSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // The handler casts BindingContext back, so it must remain the ControlViewModel set by
            // the constructor.
            var controlItem = (ControlViewModel)BindingContext;

            // bool.ToString gives "True" or "False".
            controlItem.CurrentValue = controlItem.IsSelected.ToString();

            // Only required controls change ShowRequired: switching on hides the warning,
            // switching off shows it.
            if (e.Value)
            {
                if (controlItem.Required)
                {
                    controlItem.ShowRequired = false;
                }
            }
            else if (controlItem.Required)
            {
                controlItem.ShowRequired = true;
            }
        }
    }
}
