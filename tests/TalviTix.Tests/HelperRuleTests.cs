/*
 * Checks ViewModelHelper's conversions without the backend or the phone. One test turns a tickets
 * table of header and row cells into ticket view models. Another shows that an empty table gives
 * null. A third restores a step's saved control answers and then rebuilds the request sent back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Prism.Events;
using TalviTix.Core.Helpers;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Enumerations;
using TalviTix.Infrastructure.Models.Responses;
using Xunit;

namespace TalviTix.Tests
{
    public class HelperRuleTests
    {
        /// <summary>
        /// Builds a table cell from its key and label.
        /// </summary>
        static Cell C(string key, string label) => new Cell { Key = key, Label = label };

        [Fact]
        public void TicketsTableBecomesTicketsWithTheirVisibleCells()
        {
            // The header has four columns, one of them ticketId with an empty label. The single
            // row has only three cells and no AppointmentTime.
            var table = new ResponseBase<Tickets>
            {
                HttpResponse = new HttpResponseMessage(),
                Data = new Tickets
                {
                    Head = new List<Cell> { C("Number", "Ticket"), C("Status", "Status"), C("ticketId", ""), C("AppointmentTime", "Appointment time") },
                    Body = new List<Row> { new Row { Cells = new List<Cell> { C("Number", "T-1"), C("Status", "ready"), C("ticketId", "id-1") } } }
                }
            };

            var ticket = ViewModelHelper.TicketToTicketViewModel(table, null, new EventAggregator()).Single();

            Assert.Equal(TicketStatus.Ready, ticket.Status);
            Assert.Equal("id-1", ticket.Id);
            Assert.Equal("T-1", ticket.TicketNumber);
            // The visible cells keep the header's order and labels; neither the Status column nor
            // the ticketId column appears.
            Assert.Equal(new[] { "Ticket", "Appointment time" }, ticket.TicketCells.Select(c => c.CellTitle));
            // The row has no AppointmentTime cell, so that visible cell's value is null.
            Assert.Null(ticket.TicketCells[1].CellValue);
        }

        [Fact]
        public void NoRowsGiveNoTickets()
        {
            // With no rows the helper returns null rather than an empty list, and it does so even
            // though no HTTP response is set.
            var table = new ResponseBase<Tickets> { Data = new Tickets { Head = new List<Cell>(), Body = new List<Row>() } };
            Assert.Null(ViewModelHelper.TicketToTicketViewModel(table, null, new EventAggregator()));
        }

        [Fact]
        public void StepControlsRestoreSavedAnswersAndSendThemBack()
        {
            // One section with four kinds of control, each carrying a saved CurrentValue.
            var step = new StepDetail
            {
                Id = "2",
                Sections = new List<Section>
                {
                    new Section
                    {
                        Key = "fuelLevelCheck",
                        Controls = new List<Control>
                        {
                            new Control { Key = "sealNumber", Type = "select|multiple", CurrentValue = "A1||B2" },
                            new Control { Key = "refrigeratedPickUp", Type = "select|radio", CurrentValue = "Yes" },
                            new Control { Key = "fuelLevel", Type = "select|dropDown", CurrentValue = "1/2", Data = new List<Data> { new Data { Value = "1/4" }, new Data { Value = "1/2" } } },
                            new Control { Key = "inboundShipment", Type = "text|service", CurrentValue = "SH100" }
                        }
                    }
                }
            };

            var detail = ViewModelHelper.SetStepDetail(step, new EventAggregator(), false);
            var controls = detail.Sections[0].Controls;

            // A multiple select's "A1||B2" is split on "||" into one data item per value.
            Assert.Equal(new[] { "A1", "B2" }, controls[0].Data.Select(d => d.Value));
            // A radio control's saved "Yes" becomes a selected state.
            Assert.True(controls[1].IsSelected);
            // The dropdown's selection is the data item whose Value equals the saved value.
            Assert.Equal("1/2", controls[2].SelectedData.Value);
            Assert.Equal("0", detail.Sections[0].Height);
            // The helper keeps the fuelLevelCheck section in the static FuelLevelSection.
            Assert.Same(detail.Sections[0], ViewModelHelper.FuelLevelSection);

            controls[1].IsSelected = false;
            controls[3].TextServiceValues = ViewModelHelper.SetShipments(new List<Shipment> { new Shipment { Key = "Carrier", Value = "Blue Line Freight" } });
            // ToDictionary throws on a repeated key, so this also checks that no key is sent
            // twice.
            var request = ViewModelHelper.GetControlsRequest(detail).ToDictionary(c => c.Key, c => c.Value);

            Assert.Equal("A1||B2", request["sealNumber"]);
            // Unselecting the radio control makes it send "No".
            Assert.Equal("No", request["refrigeratedPickUp"]);
            Assert.Equal("1/2", request["fuelLevel"]);
            // A checked shipment sends its number and each row it found under the row's own key.
            Assert.Equal("SH100", request["inboundShipment"]);
            Assert.Equal("Blue Line Freight", request["Carrier"]);
        }
    }
}
