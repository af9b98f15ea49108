/*
 * Hosts a text entry bound to a ControlViewModel, running its check command when focus leaves and
 * its clear command when the text empties.
 */
using TalviTix.Core.ViewModels.Domain;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Modules
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TextServiceControl : ContentView
	{
        ControlViewModel viewModel;

        public TextServiceControl(ControlViewModel controlItem)
        {
            InitializeComponent();
            Content.BindingContext = controlItem;
            // Kept so the event handlers reach the commands without reading BindingContext.
            viewModel = controlItem;
        }

        void ExtendedEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if(viewModel != null)
            {
                viewModel.CheckTextServiceCommand.Execute();
            }
        }

        void ExtendedEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fires only once the text is emptied, such as after deleting its last character.
            if(string.IsNullOrEmpty(e.NewTextValue) && viewModel != null)
            {
                viewModel.ClearTextServiceCommand.Execute();
            }
        }
	}
}
