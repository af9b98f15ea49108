/*
 * Covers the ticket step wizard. The first three tests drive StepsPage through the Driver harness
 * against the backend, and the last three build view models directly. StepsPageViewModel holds the
 * selected step, the first failed control and the outbound shipment flag. ViewModelHelper turns
 * StepDetail models into control view models and exposes static sections whose Height and Required
 * values the shipment lookup changes. Validate reads the current controls and records the one that
 * failed, so the tests set values and flags first and then read FailedControl and ShowRequired.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using TalviTix.Core.Helpers;
using TalviTix.Core.ViewModels;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Models.Responses;
using TalviTix.Views;
using Xunit;

namespace TalviTix.Tests
{
    public class StepsTests : BackendTest
    {
        /// <summary>
        /// Casts the current page's binding context, so it is only valid while a StepsPage is
        /// shown.
        /// </summary>
        static StepsPageViewModel Steps(Driver driver) => (StepsPageViewModel)driver.Page.BindingContext;

        [Fact]
        public void NewTicketGoesFromTheFirstStepToFinishAndShowsItsQrCode()
        {
            using var driver = new Driver().SignIn();
            // A new ticket opens on its first step, so no back arrow is offered.
            driver.Tap("Button: Create new ticket");
            Assert.DoesNotContain("arrow_back", driver.Screen);

            // Moving on with no facility chosen fails validation and sets ShowControlToFocus on
            // the failed control.
            driver.Tap("arrow_next");
            Assert.Contains("Choose a facility", driver.Screen);
            Assert.True(Steps(driver).FailedControl.ShowControlToFocus);

            // Save for later creates the ticket from the first step and keeps the wizard open on
            // it.
            driver.Type("Picker [Choose the facility]", "South Dock").Tap("Picking up").Tap("Save for later");
            Assert.True(Steps(driver).IsCreatedTicket);
            Assert.Contains("Welcome!", driver.Screen);
            driver.Tap("arrow_next");
            Assert.Contains("Great! we are almost ready to go!", driver.Screen);
            Assert.Contains("Picker [Choose the trailer type]", driver.Screen);

            // Going back keeps the earlier answer, shown with the selected icon.
            driver.Tap("arrow_back");
            Assert.Contains("Welcome!", driver.Screen);
            Assert.Contains("Tap: Picking up (pickup.svg, selected.svg)", driver.Screen);
            driver.Tap("arrow_next");

            // An unknown shipment number raises an alert as soon as it is typed.
            driver.Type("Entry [Shipment number]", "SH999", 1);
            Assert.Contains("ALERT TalviTix: Shipment not found.", driver.Screen);
            // The + button adds the typed seal number. The step still refuses to advance and shows
            // a hint, because the shipment was not found.
            driver.Say("OK").Type("Entry [Trailer number]", "TR77").Type("Entry [Seal number]", "S1").Tap("Button: +").Tap("arrow_next");
            Assert.Contains("Great! we are almost ready to go!", driver.Screen);
            Assert.Contains("Enter a shipment number that can be found", driver.Screen);

            // A shipment the backend knows lets the step advance to the safety questions.
            driver.Type("Entry [Shipment number]", "SH200", 1).Tap("arrow_next");
            Assert.Contains("Are you wearing a safety vest?", driver.Screen);
            // The vest question blocks the next step with its message until the switch is tapped.
            driver.Tap("arrow_next");
            Assert.Contains("A safety vest is required", driver.Screen);
            driver.Tap("Switch: off").Tap("arrow_next");

            // Finishing opens the new ticket's QR page; back on the list, the ticket shows the
            // chosen facility as its shipment location.
            Assert.IsType<TicketQrPage>(driver.Page);
            Assert.Contains("T-1008", driver.Screen);
            driver.Say("back");
            Assert.IsType<TicketsPage>(driver.Page);
            Assert.Contains("Ticket: T-1008", driver.Screen);
            Assert.Contains("Shipment location: South Dock", driver.Screen);
        }

        [Fact]
        public void ReadOnlyTicketShowsItsAnswersWithoutChecksOrSaving()
        {
            using var driver = new Driver().SignIn();
            // View opens the ticket read-only: fields are disabled, the seal list has no X button,
            // and the last step has no next arrow.
            driver.Tap("Action: View");

            Assert.Contains("Picker [Choose the facility]: North Yard (North Yard, South Dock) (disabled)", driver.Screen);
            driver.Tap("arrow_next");
            Assert.Contains("Entry [Shipment number]: SH200 (disabled)", driver.Screen);
            Assert.Contains("SEAL1", driver.Screen);
            Assert.DoesNotContain("Button: X", driver.Screen);
            driver.Tap("arrow_next");
            Assert.Contains("Are you wearing a safety vest?", driver.Screen);
            Assert.DoesNotContain("arrow_next", driver.Screen);
        }

        [Fact]
        public void TextServiceOutcomesDecideTheShipmentAndTheSectionsItNeeds()
        {
            using var driver = new Driver().SignIn();
            // Edit opens a saved ticket; after one next, Controls[1] of the first section is the
            // control the test treats as the outbound shipment.
            driver.Tap("Action: Edit").Tap("arrow_next");
            var steps = Steps(driver);
            var outbound = steps.SelectedStep.StepDetail.Sections[0].Controls[1];
            // These sections are static members of ViewModelHelper, so their Height and Required
            // values reflect the latest lookup on any step.
            var fuel = ViewModelHelper.FuelLevelSection;
            var reefer = ViewModelHelper.TrailerInfoPickUpSection.Controls.Single(c => c.Key == "refrigeratedPickUp");
            Assert.True(steps.OutBoundShipmentIsValid);
            Assert.Equal("0", fuel.Height);

            // SH100 changes the fuel section's Height from "0" to "-1", makes its first control
            // and the refrigeratedPickUp control required, fills Live load and marks the field
            // loaded.
            driver.Type("Entry [Shipment number]", "SH100", 1);
            Assert.Equal(("-1", true, true), (fuel.Height, fuel.Controls[0].Required, reefer.Required));
            Assert.Contains("Live load: Yes", driver.Screen);
            Assert.True(outbound.IsLoaded);

            // SH300 is found but not ready: an alert shows, yet the shipment still counts as valid
            // and the fuel section returns to "0" and not required.
            driver.Type("Entry [Shipment number]", "SH300", 1);
            Assert.Contains("Shipment is not ready to be picked up.", driver.Screen);
            driver.Say("OK");
            Assert.True(steps.OutBoundShipmentIsValid);
            Assert.Equal(("0", false, false), (fuel.Height, fuel.Controls[0].Required, outbound.ShowRequired));

            // SH999 is not found, so the flag turns false and the field is marked required.
            driver.Type("Entry [Shipment number]", "SH999", 1).Say("OK");
            Assert.False(steps.OutBoundShipmentIsValid);
            Assert.True(outbound.ShowRequired);

            // Clearing the field drops the looked-up values and keeps it marked required.
            driver.Type("Entry [Shipment number]", "", 1);
            Assert.Null(outbound.TextServiceValues);
            Assert.True(outbound.ShowRequired);
        }

        [Fact]
        public void ValidateFailsOnEmptyRequiredUncheckedShipmentsAndRequiredNoAnswers()
        {
            var events = new EventAggregator();
            // The controls are built through SetStepDetail, so they are the same view models the
            // page would use: a required shipment lookup, a required radio answered False, a
            // required empty text and an optional empty text.
            var detail = ViewModelHelper.SetStepDetail(new StepDetail
            {
                Sections = new List<Section>
                {
                    new Section
                    {
                        Controls = new List<Control>
                        {
                            new Control { Key = "outboundShipment", Type = "text|service", Required = true, CurrentValue = "SH1" },
                            new Control { Key = "safetyVestDriver", Type = "select|radio", Required = true, CurrentValue = "False" },
                            new Control { Key = "trailerNumber", Type = "select|text", Required = true },
                            new Control { Key = "comments", Type = "select|text" }
                        }
                    }
                }
            }, events, false);
            var controls = detail.Sections[0].Controls;
            // Only the event aggregator is passed, which these Validate calls show is enough.
            var steps = new StepsPageViewModel(null, null, null, null, null, null, events, null)
            {
                SelectedStep = new StepViewModel { StepDetail = detail }
            };

            // First pass: the shipment fails while OutBoundShipmentIsValid is false, "False" fails
            // the required radio and the empty required text fails. The optional comments stay
            // unmarked, and FailedControl is the first failing control in list order.
            Assert.False(steps.Validate());
            Assert.Same(controls[0], steps.FailedControl);
            Assert.Equal(new[] { true, true, true, false }, controls.Select(c => c.ShowRequired));

            // With the flag set, the radio at "True" and the text filled, Validate passes and
            // FailedControl is cleared.
            steps.OutBoundShipmentIsValid = true;
            controls[1].CurrentValue = "True";
            controls[2].CurrentValue = "TR1";
            Assert.True(steps.Validate());
            Assert.Null(steps.FailedControl);

            // A required radio fails on "no" just as on "False".
            controls[1].CurrentValue = "no";
            Assert.False(steps.Validate());
            Assert.Same(controls[1], steps.FailedControl);
        }

        [Fact]
        public void SealNumbersKeepLettersAndDigitsAndHideTheEntryAtTwelve()
        {
            // A stand-alone seal control, with IsVisible set so that the hide rule can be
            // observed.
            var seal = new ControlViewModel(new EventAggregator()) { Key = "sealNumber", Type = "select|multiple", IsVisible = true };

            // Only letters and digits are kept, then the text is cut to 12: ab-12 34/cd-0123456789
            // strips to ab1234cd0123456789 (18 characters) and keeps ab1234cd0123.
            seal.SealNumberText = "ab-12 34/cd-0123456789";
            Assert.Equal("ab1234cd0123", seal.SealNumberText);
            // Adding stores the cleaned value and empties the text.
            seal.AddDataCommand.Execute();
            Assert.Equal(("ab1234cd0123", ""), (seal.Data.Single().Value, seal.SealNumberText));

            // Eleven more adds bring Data to twelve entries, which hides the entry. Removing one
            // brings it back with eleven entries.
            for (int i = 1; i < 12; i++)
            {
                seal.SealNumberText = "S" + i;
                seal.AddDataCommand.Execute();
            }
            Assert.False(seal.IsVisible);

            seal.RemoveData(seal.Data[0]);
            Assert.True(seal.IsVisible);
            Assert.Equal(11, seal.Data.Count);

            // The seal values round-trip through CurrentValue joined with "||": SetStepDetail
            // splits them back into Data in the same order, and with eleven entries the control
            // stays visible.
            var restored = ViewModelHelper.SetStepDetail(new StepDetail
            {
                Sections = new List<Section> { new Section { Controls = new List<Control> { new Control { Key = "sealNumber", Type = "select|multiple", CurrentValue = string.Join("||", seal.Data.Select(d => d.Value)) } } } }
            }, new EventAggregator(), false).Sections[0].Controls[0];
            Assert.Equal(seal.Data.Select(d => d.Value), restored.Data.Select(d => d.Value));
            Assert.True(restored.IsVisible);
        }
    }
}
