/*
 * Binds a ControlViewModel to the view's content, and on text edits sets that model's ShowRequired
 * flag when a required field is emptied.
 */
using TalviTix.Core.ViewModels.Domain;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Modules
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTextControl : ContentView
    {
        public SelectTextControl(ControlViewModel controlItem)
        {
            InitializeComponent();

            // The text handler casts Content.BindingContext back to ControlViewModel, so it relies
            // on this assignment.
            Content.BindingContext = controlItem;
        }

        void ExtendedEntry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var control = (ControlViewModel)Content.BindingContext;

            if (control.Required)
            {
                // A change whose old text is null hides the warning even if the new text is empty.
                if (e.OldTextValue != null && e.NewTextValue == string.Empty)
                {
                    control.ShowRequired = true;
                }
                else
                {
                    control.ShowRequired = false;
                }
            }
        }
    }
}
