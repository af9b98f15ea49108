/*
 * A list cell for tickets that rebuilds its context menu whenever the bound ticket changes: closed
 * or resolved tickets get only a View action, and every other status gets Edit plus a destructive
 * Delete.
 */
using System.Collections.Generic;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Enumerations;
using TalviTix.Infrastructure.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Controls {    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketViewCell : ViewCell {
        public TicketViewCell() {
            InitializeComponent();
        }

        #region === Public Overrides ===
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            // Returning early leaves the existing actions in place and skips the cast below.
            if (BindingContext is null) return;

            var menuItems = new List<MenuItem>();
            // A direct cast, so a non-null context of any other type throws InvalidCastException.
            var ticketVm = (TicketViewModel)BindingContext;

            if (ticketVm.Status == TicketStatus.Closed || ticketVm.Status == TicketStatus.Resolved) {
                menuItems.Add(new MenuItem {
                    Command = ticketVm.ViewTicketCommand,
                    Text = AppResources.ViewText
                });
            }
            else {
                menuItems.Add(new MenuItem {
                    Command = ticketVm.EditTicketCommand,
                    Text = AppResources.EditText
                });
                menuItems.Add(new MenuItem {
                    Command = ticketVm.DeleteTicketCommand,
                    Text = AppResources.DeleteText,
                    IsDestructive = true
                });
            }       

            // The cell can be rebound to another ticket, and without clearing first, actions from
            // the earlier binding would pile up.
            ContextActions.Clear();
            foreach (var menuItem in menuItems) {
                ContextActions.Add(menuItem);
            }
        }               
        #endregion
    }
}
