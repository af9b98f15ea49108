/*
 * Checks the signed-in tickets list through the Driver harness: paging, pull to refresh,
 * filtering, the View, Edit and Delete actions, the QR button and the attachment popup. Each test
 * signs in fresh. Several tests read TicketsPageViewModel from the page's binding context to
 * compare the view model with what the screen shows. The counts rely on the backend serving five
 * tickets on the first page and seven after Load more.
 */
using System;
using System.IO;
using System.Linq;
using TalviTix.Core.ViewModels;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Views;
using Xunit;

namespace TalviTix.Tests
{
    public class TicketsTests : BackendTest
    {
        static Driver SignedIn() => new Driver().SignIn();

        static TicketsPageViewModel Tickets(Driver driver) => (TicketsPageViewModel)driver.Page.BindingContext;

        [Fact]
        public void ListShowsTicketsLoadsMoreAndRefreshesFromTheFirstPage()
        {
            using var driver = SignedIn();

            // Two tickets show a QR button, and the number of image buttons equals the number of
            // Ready tickets in the view model.
            Assert.Equal(5, driver.Count("Ticket: T-"));
            Assert.Equal(2, driver.Count("ImageButton: File: qr_code"));
            Assert.Equal(Tickets(driver).Tickets.Count(t => t.Status.ToString() == "Ready"), driver.Count("ImageButton"));

            // Load more appends the second page and disappears once nothing is left; a ticket
            // without an appointment reads Unavailable.
            driver.Tap("Load more...");
            Assert.Equal(7, driver.Count("Ticket: T-"));
            Assert.Contains("Appointment time: Unavailable", driver.Screen);
            Assert.Contains("Shipment location: South Dock", driver.Screen);
            Assert.DoesNotContain("Load more...", driver.Screen);

            // Pull to refresh reloads from the first page, bringing back five tickets and the Load
            // more link, and leaves IsLoading false.
            driver.Tap("List (pull to refresh)");
            Assert.Equal(5, driver.Count("Ticket: T-"));
            Assert.Contains("Load more...", driver.Screen);
            Assert.False(Tickets(driver).IsLoading);
        }

        [Fact]
        public void FilterShowsOnlyTheTickedTypesAndStatuses()
        {
            using var driver = SignedIn();
            driver.Tap("Load more...").Tap("Toolbar: Filter");

            Assert.IsType<FilterTicketsPage>(driver.Page);
            // Ticking ALL ticks the type boxes and disables them, so only the READY tap narrows
            // the result.
            driver.Tap("CheckBox: [ ] ALL");
            Assert.Contains("CheckBox: [x] PICKUP (disabled)", driver.Screen);
            driver.Tap("READY").Tap("Toolbar: Apply");

            Assert.IsType<TicketsPage>(driver.Page);
            // The two Ready tickets remain in list order, and the status filter is kept on the
            // shared ContextViewModel.
            Assert.Equal(new[] { "Ticket: T-1007", "Ticket: T-1003" }, driver.Phone.Items.Select(i => i.Text).Where(t => t.StartsWith("Ticket: ")));
            Assert.Equal("Ready", string.Join("|", App.Resolve<ContextViewModel>().FilterStatus));

            // A filter that no ticket passes: the text and button to create one.
            driver.Tap("Toolbar: Filter").Tap("CheckBox: [x] ALL").Tap("BOTH").Tap("READY").Tap("DONE").Tap("Toolbar: Apply");
            // The second filter passes no ticket, so the list shows its empty text and a create
            // button that opens the steps.
            Assert.Equal(0, driver.Count("Ticket: T-"));
            Assert.Contains("You have no tickets yet", driver.Screen);
            driver.Tap("Button: Create new ticket");
            Assert.IsType<StepsPage>(driver.Page);
        }

        [Fact]
        public void TicketActionsEditViewAndDelete()
        {
            using var driver = SignedIn();

            // View opens the steps read-only without Save for later; Swipe: Edit opens ticket-7
            // for editing, with its id in the form.
            driver.Tap("Action: View");
            var view = Assert.IsType<StepsPage>(driver.Page);
            Assert.True(((StepsPageViewModel)view.BindingContext).IsReadOnly);
            Assert.DoesNotContain("Save for later", driver.Screen);
            Assert.Contains("Picker [Choose the facility]: North Yard (North Yard, South Dock) (disabled)", driver.Screen);
            driver.Say("back").Tap("Swipe: Edit");
            var edit = (StepsPageViewModel)driver.Page.BindingContext;
            Assert.True(edit.IsEditingTicket);
            Assert.Equal("ticket-7", edit.Form.TicketId);
            driver.Say("back");

            // Delete asks for confirmation with the ticket number, and CANCEL keeps the ticket.
            driver.Tap("Action: Delete");
            Assert.Contains("ALERT Delete Ticket confirmation: Are you sure you want to delete the ticket #T-1007 ?", driver.Screen);
            driver.Say("CANCEL");
            Assert.Contains("Ticket: T-1007", driver.Screen);
            // After a second page the reload starts again at the first.
            driver.Tap("Load more...").Tap("Action: Delete").Say("CONFIRM");
            // Confirming after Load more removes the ticket and reloads only the first page, so
            // five tickets and the link come back.
            Assert.DoesNotContain("Ticket: T-1007", driver.Screen);
            Assert.Equal(5, driver.Count("Ticket: T-"));
            Assert.Contains("Load more...", driver.Screen);
        }

        [Fact]
        public void QrButtonShowsTheTicketsCodeAndATicketWithoutOneReturns()
        {
            using var driver = SignedIn();

            // The QR page shows the backend's code image for the ticket number.
            driver.Tap("ImageButton: File: qr_code");
            Assert.IsType<TicketQrPage>(driver.Page);
            Assert.Contains("Image: http://localhost:5080/files/qr/T-1007.svg", driver.Screen);
            Assert.Contains("3. T-1007", driver.Screen);
            driver.Say("back");

            // The command is run directly on a Done ticket's view model, and Settle lets
            // navigation finish; the list page stays.
            Tickets(driver).Tickets.First(t => t.Status.ToString() == "Done").OpenQrCodeCommand.Execute();
            driver.Phone.Settle();
            Assert.IsType<TicketsPage>(driver.Page);
        }

        [Fact]
        public void TicketAttachmentsOpenInThePopup()
        {
            using var driver = SignedIn();
            // Opening an attachment writes an "(opened url)" line to the console, so Console.Out
            // is swapped for a StringWriter and restored in finally even when an assertion fails.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                driver.Tap("Tap: card");
                Assert.DoesNotContain("Bill of lading", driver.Screen);
                // A single tap leaves the popup closed; this call, with 3, opens it and lists the
                // attachments.
                driver.Tap("Tap: card", 3);
                Assert.Contains("Tap: Delivery receipt", driver.Screen);
                driver.Tap("Bill of lading");
                // The opened link has the space in the file name encoded as %20.
                Assert.Contains("(opened http://localhost:5080/files/bill%20of%20lading.pdf)", output.ToString());
                driver.Tap("Button: Close");
                Assert.DoesNotContain("Bill of lading", driver.Screen);
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
