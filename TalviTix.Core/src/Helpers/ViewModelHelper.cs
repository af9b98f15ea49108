/*
 * Static helpers map between the Infrastructure request and response models and the Core view
 * models. Responses come in through the Set methods and TicketToTicketViewModel, which build view
 * models and hand the IEventAggregator to those that take one. The Get methods go the other way:
 * GetControlsRequest flattens a step's controls into key/value pairs, and GetStepSavingRequest
 * wraps them. SetStepDetail and GetControlsRequest agree on formats: seal numbers are sent joined
 * by "||", select|multiple values are split on '|', and radio controls use "Yes"/"No".
 * SetStepDetail also writes two static section properties that every caller shares and that a
 * later matching step overwrites.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Events;
using TalviTix.Core.ViewModels;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Enumerations;
using TalviTix.Infrastructure.Models;
using TalviTix.Infrastructure.Models.Responses;
using Control = TalviTix.Infrastructure.Models.Responses.Control;
using Data = TalviTix.Infrastructure.Models.Responses.Data;

namespace TalviTix.Core.Helpers
{
    public class ViewModelHelper
    {
        public static bool LiveLoadIsValid { get; set; }

        /// <summary>
        /// Holds the section from the most recent SetStepDetail call whose key is exactly
        /// "fuelLevelCheck". A step without such a section leaves the earlier value in place.
        /// </summary>
        public static SectionViewModel FuelLevelSection { get; set; }

        /// <summary>
        /// Holds the most recent section whose key equals "trailerinfopickup" ignoring case, for
        /// example "trailerInfoPickUp". Steps that lack one do not clear it.
        /// </summary>
        public static SectionViewModel TrailerInfoPickUpSection { get; set; }

        /// <summary>
        /// Copies a driver response into a view model, and driver must be non-null. Avatar gets
        /// "?id=" plus a new GUID, so "a.png" becomes "a.png?id=&lt;guid&gt;" and differs on each
        /// call. GetDriverRequest copies that decorated URL back unchanged.
        /// </summary>
        internal static DriverViewModel SetDriverInfo(Driver driver)
        {
            return new DriverViewModel
            {
                FirstName = driver.FirstName,
                LastName = driver.LastName,
                Avatar = $"{driver.Avatar}?id={Guid.NewGuid()}",
                Dob = driver.Dob,
                Email = driver.Email,
                CountryCode = driver.CountryCode,
                Gender = driver.Gender,
                LicenseNumber = driver.LicenseNumber,
                LicenseStateCode = driver.LicenseStateCode,
                Password = driver.Password,
                PhoneNumber = driver.PhoneNumber,
                DriverId = driver.Id,
                LicensePlate = driver.LicensePlate
            };
        }

        /// <summary>
        /// Builds a minimal driver from a login token: only the id, names and email are set, and
        /// all other fields keep their defaults.
        /// </summary>
        internal static DriverViewModel SetDriver(Token driverToken)
        {
            return new DriverViewModel()
            {
                DriverId = driverToken.DriverId,
                FirstName = driverToken.FirstName,
                LastName = driverToken.LastName,
                Email = driverToken.Email
            };
        }

        /// <summary>
        /// Turns a driver view model back into a request. Unlike SetDriverInfo it also carries
        /// OldPassword. Avatar is sent exactly as held, including any query that SetDriverInfo
        /// appended.
        /// </summary>
        internal static Driver GetDriverRequest(DriverViewModel driver)
        {
            return new Driver()
            {
                Id = driver.DriverId,
                FirstName = driver.FirstName,
                LastName = driver.LastName,
                Avatar = driver.Avatar,
                Dob = driver.Dob,
                Email = driver.Email,
                Gender = driver.Gender,
                LicenseNumber = driver.LicenseNumber,
                LicenseStateCode = driver.LicenseStateCode,
                Password = driver.Password,
                OldPassword = driver.OldPassword,
                PhoneNumber = driver.PhoneNumber,
                CountryCode = driver.CountryCode,
                LicensePlate = driver.LicensePlate
            };
        }


        /// <summary>
        /// Builds one StepViewModel for each response step, in response order, and every step gets
        /// the same isReadOnly flag.
        /// </summary>
        internal static FormViewModel SetForm(Form response, bool isReadOnly)
        {
            var steps = new List<StepViewModel>();

            foreach (var stepItem in response.Steps)
                steps.Add(new StepViewModel
                {
                    Id = stepItem.Id,
                    FinalStep = stepItem.FinalStep,
                    Description = stepItem.Description,
                    IsReadOnly = isReadOnly
                });

            return new FormViewModel
            {
                TicketId = response.TicketId,
                Steps = steps
            };
        }

        /// <summary>
        /// Builds the step's sections and controls in response order. For each control it copies
        /// the option list, then sets type-specific selection state from CurrentValue. As a side
        /// effect it records the fuel-level and trailer-pickup sections in the static properties.
        /// </summary>
        internal static StepDetailViewModel SetStepDetail(StepDetail response, IEventAggregator eventAggregator, bool isReadOnly)
        {
            List<SectionViewModel> sections = new List<SectionViewModel>();

            foreach (Section sectionItem in response.Sections)
            {
                List<ControlViewModel> controls = new List<ControlViewModel>();

                foreach (Control controlItem in sectionItem.Controls)
                {
                    ObservableCollection<DataViewModel> data = new ObservableCollection<DataViewModel>();

                    // Options are copied only when some exist and the type is not select|multiple,
                    // because a multiple control builds its Data from CurrentValue further down.
                    // controlItem.Data must be non-null, or Any throws.
                    if (controlItem.Data.Any() && controlItem.Type != "select|multiple")
                        foreach (Data dataItem in controlItem.Data)
                        {
                            data.Add(new DataViewModel
                            {
                                ImageUrl = dataItem.ImageUrl,
                                Label = dataItem.Label,
                                SelectedImageUrl = dataItem.SelectedImageUrl,
                                Value = dataItem.Value,
                                IsReadOnly = isReadOnly
                            });
                        }

                    // Every control starts visible and unfocused. The select|multiple branch may
                    // then change IsVisible.
                    var control = new ControlViewModel(eventAggregator)
                    {
                        CurrentValue = controlItem.CurrentValue,
                        Mobile = controlItem.Mobile,
                        IsReadOnly = isReadOnly,
                        Key = controlItem.Key,
                        Label = controlItem.Label,
                        Data = data,
                        Placeholder = controlItem.Placeholder,
                        Min = controlItem.Min,
                        Max = controlItem.Max,
                        Required = controlItem.Required,
                        Single = controlItem.Single,
                        Type = controlItem.Type,
                        Url = controlItem.Url,
                        IsVisible = true,
                        WarningMessage = controlItem.InvalidValueMessage,
                        FuelCheckDriver = controlItem.blnLiveLoad,
                        ShowControlToFocus = false
                    };

                    // Type-specific setup runs only when CurrentValue holds non-whitespace text.
                    // Otherwise the control keeps its empty selection and default flags.
                    if (!string.IsNullOrWhiteSpace(controlItem.CurrentValue))
                        switch (controlItem.Type)
                        {
                            case "select|multiple":
                                {
                                    // Splitting on '|' and removing empty pieces turns the
                                    // "||"-joined form that GetControlsRequest produces, such as
                                    // "111||222", back into the separate values 111 and 222.
                                    var values = controlItem.CurrentValue.Split(new[] { '|', '|' }, StringSplitOptions.RemoveEmptyEntries);
                                    control.Data = new ObservableCollection<DataViewModel>(values.Select(d => new DataViewModel
                                    {
                                        Value = d,
                                        IsReadOnly = isReadOnly
                                    }));

                                    // The control is shown only while it holds fewer than 12
                                    // values, as AddData and RemoveData keep it.
                                    control.IsVisible = control.Data.Count < 12;

                                    // A value made only of separators, such as "||", leaves no
                                    // entries, so the stored text is cleared.
                                    if (control.Data.Count <= 0)
                                        control.CurrentValue = string.Empty;

                                    break;
                                }
                            case "select|dropDown":
                            case "select|image":
                                // The preselected option is the one whose Value equals
                                // CurrentValue exactly, with case counting. If none matches,
                                // SelectedData is null and no option is marked.
                                control.SelectedData = control.Data?.FirstOrDefault(d => d.Value == controlItem.CurrentValue);

                                if (control.SelectedData != null) control.SelectedData.IsSelected = true;
                                break;
                            case "custom|radio":
                                // Matches the same way as the dropdown and image case: an exact
                                // Value match, or no selection at all.
                                control.SelectedData = control.Data?.FirstOrDefault(d => d.Value == controlItem.CurrentValue);

                                if (control.SelectedData != null) control.SelectedData.IsSelected = true;
                                break;
                            case "text|service":
                                // A stored value means the service text is already present, so the
                                // control starts as loaded.
                                control.IsLoaded = true;
                                break;
                            case "select|radio":
                                // Only the exact text "Yes" selects the radio, so "yes" or "True"
                                // leave it unselected. GetControlsRequest writes it back as "Yes"
                                // or "No".
                                control.IsSelected = controlItem.CurrentValue == "Yes";
                                break;
                        }

                    controls.Add(control);
                }

                var section = new SectionViewModel
                {
                    Label = sectionItem.Label,
                    Key = sectionItem.Key,
                    Controls = controls
                };

                // A null key counts as empty. The match is case-sensitive, and a matching section
                // starts with Height "0".
                if ((section.Key ?? "").Equals("fuelLevelCheck"))
                {
                    section.Height = "0";
                    FuelLevelSection = section;
                }

                // ToLower makes this match case-insensitive, unlike the fuel-level check above.
                if ((section.Key ?? "").ToLower().Equals("trailerinfopickup"))
                {
                    TrailerInfoPickUpSection = section;
                }

                sections.Add(section);
            }

            return new StepDetailViewModel
            {
                Id = response.Id,
                Label = response.Label,
                TicketStatus = response.TicketStatus,
                Sections = sections
            };
        }

        /// <summary>
        /// Builds one AttachmentViewModel for each attachment, in list order, each given the shared
        /// event aggregator.
        /// </summary>
        internal static List<AttachmentViewModel> SetAttachments(List<Attachment> response, IEventAggregator eventAggregator)
        {
            List<AttachmentViewModel> attachments = new List<AttachmentViewModel>();

            foreach (Attachment attachmentItem in response)
                attachments.Add(new AttachmentViewModel(eventAggregator)
                {
                    Url = attachmentItem.Url,
                    AttachmentName = attachmentItem.AttachmentName,
                    Id = attachmentItem.Id
                });

            return attachments;
        }

        /// <summary>
        /// Builds one calling-code view model for each country entry, in list order, each given the
        /// event aggregator.
        /// </summary>
        internal static List<CallingCodeViewModel> SetCallingCodes(List<CountryCode> data, IEventAggregator eventAggregator)
        {
            List<CallingCodeViewModel> callingCodes = new List<CallingCodeViewModel>();

            foreach (CountryCode item in data)
                callingCodes.Add(new CallingCodeViewModel(eventAggregator)
                {
                    Code = item.Code,
                    DialCode = item.DialCode,
                    Name = item.Name
                });

            return callingCodes;
        }

        /// <summary>
        /// Only the client's id, logo URL and name are carried into the view model.
        /// </summary>
        internal static ClientViewModel SetClientSettings(Client client)
        {
            return new ClientViewModel
            {
                Id = client.Id,
                LogoUrl = client.LogoUrl,
                Name = client.Name
            };
        }

        /// <summary>
        /// Walks every control of every section in order and emits one key/value pair per control,
        /// plus its TextServiceValues entries. It first rewrites CurrentValue on seal-number and
        /// radio controls, so the view models keep those values afterwards. A null stepDetail gives
        /// an empty list, but a null Sections throws.
        /// </summary>
        internal static List<ControlRequest> GetControlsRequest(StepDetailViewModel stepDetail)
        {
            var controls = new List<ControlRequest>();

            stepDetail?.Sections.ForEach(section => section.Controls.ForEach(control =>
            {
                if (control.Key == "sealNumber" && control.Data != null)
                {
                    // Seal numbers are joined by "||", so values 111 and 222 become "111||222".
                    // This is the form that the select|multiple split in SetStepDetail reads back.
                    control.CurrentValue = string.Join("||", control.Data.Select(i => i.Value).ToArray());
                }

                // Any control whose key is listed in RadioControlKeys sends "Yes" or "No" from
                // IsSelected rather than its text. This runs before the pair below is built, so
                // the pair carries the rewritten value.
                ControlKeyConstants.RadioControlKeys.ToList().ForEach(key =>
                {
                    if (control.Key == key) control.CurrentValue = control.IsSelected ? "Yes" : "No";
                });


                controls.Add(new ControlRequest
                {
                    Key = control.Key,
                    Value = control.CurrentValue
                });

                // One more pair, with the entry's own key and value, is added for each entry in
                // TextServiceValues.
                control
                    .TextServiceValues?
                        .ToList()
                        .ForEach(shipment =>
                        {
                            controls.Add(new ControlRequest
                            {
                                Key = shipment.Key,
                                Value = shipment.Value
                            });
                        });
            }));

            return controls;
        }

        /// <summary>
        /// Rewrites Value on the caller's own Shipment objects, not on copies, so the input list
        /// also holds "Yes" or "No" afterwards. Only the exact texts "True" and "False" change, and
        /// "true" stays as it is.
        /// </summary>
        internal static ObservableCollection<ShipmentViewModel> SetShipments(List<Shipment> data)
        {
            var shipments = new ObservableCollection<ShipmentViewModel>();
            data.ForEach(x =>
            {
                // Silly to have a radio message of True or False when YES or NO will do. 
                if (x.Value == "True")
                {
                    x.Value = "Yes";
                }

                if (x.Value == "False")
                {
                    x.Value = "No";
                }

                shipments.Add(new ShipmentViewModel
                {
                    Key = x.Key,
                    Value = x.Value,
                    Message = x.Message
                });
            });

            return shipments;
        }

        /// <summary>
        /// Maps each state to its code and name, keeping list order.
        /// </summary>
        internal static List<StateViewModel> SetStates(List<State> data)
        {
            var states = new List<StateViewModel>();

            foreach (var item in data)
            {
                states.Add(new StateViewModel
                {
                    Code = item.Code,
                    Name = item.Name
                });
            }

            return states;
        }

        /// <summary>
        /// Wraps the pairs unchanged, for example the list from GetControlsRequest, together with
        /// the step, driver and client ids.
        /// </summary>
        internal static StepRequest GetStepSavingRequest(string stepId, string driverId, string clientId, bool finalStep,
            List<ControlRequest> controls)
        {
            return new StepRequest
            {
                StepId = stepId,
                DriverId = driverId,
                ClientId = clientId,
                FinalStep = finalStep,
                Controls = controls
            };
        }

        /// <summary>
        /// Turns a table of header and body rows into one ticket per body row. It returns null, not
        /// an empty collection, when Data or Body is null or Body has no rows, so callers must
        /// check for null.
        /// </summary>
        internal static ObservableCollection<TicketViewModel> TicketToTicketViewModel(ResponseBase<Tickets> myTickets, TicketsPageViewModel ticketsPageViewModel, IEventAggregator eventAggregator)
        {
            var tickets = new ObservableCollection<TicketViewModel>();

            if (myTickets.Data == null) return null;
            if (myTickets.Data.Body == null) return null;

            if (myTickets.Data.Body.Any())
            {
                foreach (var body in myTickets.Data.Body)
                {
                    var ticketCells = new ObservableCollection<TicketCellViewModel>();

                    // Each header with a non-empty label, other than Status, becomes a cell that
                    // takes its value from the row cell with the same key. The value is null when
                    // the row lacks that key, and Head must be non-null.
                    foreach (var header in myTickets.Data.Head)
                    {
                        if (!string.IsNullOrEmpty(header.Label) && header.Key != "Status")
                        {
                            var ticketCell = new TicketCellViewModel
                            {
                                CellTitle = header.Label,
                                CellValue = body.Cells.FirstOrDefault(a => a.Key == header.Key)?.Label
                            };

                            ticketCells.Add(ticketCell);
                        }
                    }

                    // Every row needs a Status cell that names a TicketStatus member, matched
                    // ignoring case, and a Number cell. Otherwise Enum.Parse or the Label access
                    // throws and no list is returned. Id, QRCodeUrl and Attachments are simply
                    // null when their cells are missing.
                    tickets.Add(new TicketViewModel(eventAggregator, ticketsPageViewModel)
                    {
                        Id = body.Cells.FirstOrDefault(a => a.Key == "ticketId")?.Label,
                        Status = (TicketStatus)Enum.Parse(typeof(TicketStatus), body.Cells.FirstOrDefault(a => a.Key == "Status")?.Label, true),
                        QRCodeUrl = body.Cells.FirstOrDefault(a => a.Key == "QRCodeUrl")?.Label,
                        Attachments = body.Cells.FirstOrDefault(a => a.Key == "Attachments")?.Label,
                        TicketNumber = body.Cells.FirstOrDefault(a => a.Key == "Number").Label,
                        TicketCells = ticketCells
                    });
                }
                return tickets;
            }

            return null;
        }
    }
}
