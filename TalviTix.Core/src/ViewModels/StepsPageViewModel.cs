/*
 * Drives a multi-step ticket form: it loads the client form, fills the selected step from the
 * server, checks shipment numbers against a text service, validates the step, and saves or
 * finishes the ticket. Initialize loads the form once. GetStepDetail then fills a SelectedStep
 * that its caller must already have set. Shipment checks in CheckTextService set the
 * InBoundShipmentIsValid and OutBoundShipmentIsValid flags that Validate later reads. They also
 * switch required rules on sections held statically by ViewModelHelper. FacilityId, taken from a
 * control keyed "facility", is sent with every shipment check, so it has to be read before those
 * checks run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Navigation;
using TalviTix.Core.Events;
using TalviTix.Core.Helpers;
using TalviTix.Core.Interfaces;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models;
using TalviTix.Infrastructure.Models.Responses;

namespace TalviTix.Core.ViewModels
{
    public class StepsPageViewModel : ViewModelBase
    {
        private ShipmentViewModel reefers;

        private readonly IResourcesService resourcesService;

        private readonly ITicketsRepository ticketsRepository;

        private readonly IMetricsService metricsService;

        private readonly IClientRepository clientRepository;

        private readonly ContextViewModel contextViewModel;

        private readonly IEventAggregator eventAggregator;

        private readonly IDialogService dialogService;

        private FormViewModel form;

        private StepViewModel selectedStep;

        /// <summary>
        /// Set by Initialize when a TicketId parameter arrives and the page is not read-only;
        /// together with IsCreatedTicket it makes Save skip ticket creation.
        /// </summary>
        private bool isEditingTicket;

        /// <summary>
        /// Becomes true once CreateTicket succeeds, so a later Save, including a retry after
        /// SaveAnswers failed, saves answers without creating the ticket again.
        /// </summary>
        private bool isCreatedTicket;

        /// <summary>
        /// Passed with every text-service request in CheckTextService; filled from the "facility"
        /// control both when a step loads and when answers are saved.
        /// </summary>
        private string facilityId;

        private bool isNextButtonVisible;

        private bool isReadOnly;

        /// <summary>
        /// Written by ValidateShipmentNumbers after each shipment check and read by Validate; stays
        /// false until a check on the inbound control succeeds or is accepted.
        /// </summary>
        private bool inBoundShipmentIsValid;

        private bool outBoundShipmentIsValid;

        /// <summary>
        /// Compared case-insensitively with control keys, so "InboundShipment" or "INBOUNDSHIPMENT"
        /// match as well.
        /// </summary>
        private readonly string InBoundShipmentKey = "inboundShipment";

        private readonly string OutBoundShipmentKey = "outboundShipment";

        private ControlViewModel failedControl;

        public FormViewModel Form
        {
            get
            {
                return this.form;
            }

            set
            {
                if (object.Equals(this.form, value))
                {
                    return;
                }

                this.form = value;
                this.OnPropertyChanged(nameof(this.Form));
            }
        }

        public StepViewModel SelectedStep
        {
            get
            {
                return this.selectedStep;
            }

            set
            {
                if (object.Equals(this.selectedStep, value))
                {
                    return;
                }

                this.selectedStep = value;
                this.OnPropertyChanged(nameof(this.SelectedStep));
            }
        }

        public bool IsEditingTicket
        {
            get
            {
                return this.isEditingTicket;
            }

            set
            {
                if (this.isEditingTicket == value)
                {
                    return;
                }

                this.isEditingTicket = value;
                this.OnPropertyChanged(nameof(this.IsEditingTicket));
            }
        }

        public bool IsCreatedTicket
        {
            get
            {
                return this.isCreatedTicket;
            }

            set
            {
                if (this.isCreatedTicket == value)
                {
                    return;
                }

                this.isCreatedTicket = value;
                this.OnPropertyChanged(nameof(this.IsCreatedTicket));
            }
        }

        public string FacilityId
        {
            get
            {
                return this.facilityId;
            }

            set
            {
                if (string.Equals(this.facilityId, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.facilityId = value;
                this.OnPropertyChanged(nameof(this.FacilityId));
            }
        }

        public bool IsNextButtonVisible
        {
            get
            {
                return this.isNextButtonVisible;
            }

            set
            {
                if (this.isNextButtonVisible == value)
                {
                    return;
                }

                this.isNextButtonVisible = value;
                this.OnPropertyChanged(nameof(this.IsNextButtonVisible));
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.isReadOnly;
            }

            set
            {
                if (this.isReadOnly == value)
                {
                    return;
                }

                this.isReadOnly = value;
                this.OnPropertyChanged(nameof(this.IsReadOnly));
            }
        }

        public bool InBoundShipmentIsValid
        {
            get
            {
                return this.inBoundShipmentIsValid;
            }

            set
            {
                if (this.inBoundShipmentIsValid == value)
                {
                    return;
                }

                this.inBoundShipmentIsValid = value;
                this.OnPropertyChanged(nameof(this.InBoundShipmentIsValid));
            }
        }

        public bool OutBoundShipmentIsValid
        {
            get
            {
                return this.outBoundShipmentIsValid;
            }

            set
            {
                if (this.outBoundShipmentIsValid == value)
                {
                    return;
                }

                this.outBoundShipmentIsValid = value;
                this.OnPropertyChanged(nameof(this.OutBoundShipmentIsValid));
            }
        }

        /// <summary>
        /// Static, so the raw detail of step "2" is kept across instances and outlives this page;
        /// GetStepDetail is what sets it.
        /// </summary>
        public static StepDetail Step2Details { get; set; }

        /// <summary>
        /// Static flags shared by every instance of this view model; nothing in this class writes
        /// them.
        /// </summary>
        public static bool LiveLoadIsValid { get; set; } = false;

        public static bool ReeferIsValid { get; set; } = false;

        /// <summary>
        /// Holds the first control that failed in the most recent Validate call, or null when
        /// everything passed. Only Validate sets it, which is why the setter is private.
        /// </summary>
        public ControlViewModel FailedControl
        {
            get
            {
                return this.failedControl;
            }

            private set
            {
                if (object.Equals(this.failedControl, value))
                {
                    return;
                }

                this.failedControl = value;
                this.OnPropertyChanged(nameof(this.FailedControl));
            }
        }

        public StepsPageViewModel(
            INavigationService navigationService,
            IResourcesService resourcesService,
            ITicketsRepository ticketsRepository,
            IMetricsService metricsService,
            IClientRepository clientRepository,
            ContextViewModel contextViewModel,
            IEventAggregator eventAggregator,
            IDialogService dialogService)
            : base(navigationService)
        {
            this.resourcesService = resourcesService;
            this.ticketsRepository = ticketsRepository;
            this.metricsService = metricsService;
            this.clientRepository = clientRepository;
            this.contextViewModel = contextViewModel;
            this.eventAggregator = eventAggregator;
            this.dialogService = dialogService;
        }

        /// <summary>
        /// Checks only required controls of the selected step and returns false if any fails. Every
        /// required control first has its markers cleared, so stale highlights disappear. An empty
        /// value fails. A filled inbound or outbound shipment control takes its result from the
        /// last shipment check. A filled control whose key is in RadioControlKeys fails on "false"
        /// or "no" in any case. Example: an empty first control sets valid to false, so a later
        /// filled inbound control skips its shipment branch and keeps ShowRequired false. Returns
        /// true when there is no step or detail.
        /// </summary>
        public bool Validate()
        {
            var valid = true;
            this.FailedControl = null;

            this.SelectedStep?.StepDetail?.Sections.ForEach(section =>
            {
                section.Controls.ForEach(control =>
                {
                    if (control.Required)
                    {
                        control.ShowRequired = false;
                        control.ShowControlToFocus = false;

                        if (string.IsNullOrEmpty(control.CurrentValue))
                        {
                            control.ShowRequired = true;
                            control.ShowControlToFocus = true;
                            valid = false;

                            // Only the first failure is kept, giving the caller one control to
                            // focus even when several fail.
                            if (this.FailedControl == null)
                            {
                                this.FailedControl = control;
                            }
                        }
                        else
                        {
                            // The shipment flag is consulted only while nothing has failed yet, so
                            // assigning it to valid can never turn a failed result back to true.
                            if (control.Key.ToLower().Equals(this.InBoundShipmentKey.ToLower()) && valid)
                            {
                                if (!InBoundShipmentIsValid && FailedControl == null)
                                {
                                    this.FailedControl = control;
                                }

                                control.ShowRequired = !InBoundShipmentIsValid;
                                valid = InBoundShipmentIsValid;

                                // Returning from the lambda moves on to the next control and skips
                                // the radio check below.
                                return;
                            }
                            else if (control.Key.ToLower().Equals(this.OutBoundShipmentKey.ToLower()) && valid)
                            {
                                if (!OutBoundShipmentIsValid && FailedControl == null)
                                {
                                    this.FailedControl = control;
                                }

                                control.ShowRequired = !OutBoundShipmentIsValid;
                                valid = OutBoundShipmentIsValid;

                                return;
                            }
                            else if (ControlKeyConstants.RadioControlKeys.ToList().Contains(control.Key))
                            {
                                var falsyValues = new List<string>() { "false", "no" };

                                if (falsyValues.Contains(control.CurrentValue.ToLower()))
                                {
                                    if (this.FailedControl == null)
                                    {
                                        this.FailedControl = control;
                                    }

                                    control.ShowRequired = true;
                                    valid = false;
                                }
                            }
                        }
                    }
                });
            });

            return valid;
        }

        public void CheckNextButtonVisibility()
        {
            this.IsNextButtonVisible = true;
        }

        /// <summary>
        /// Closes the ticket for the current driver behind a progress overlay that the finally
        /// block always removes. On success it navigates back and passes the ticket id under the
        /// lowercase key "ticketId", the same key TicketQrPageViewModel reads; on an HTTP error it
        /// shows the server message, and on an exception a generic alert and a tracked exception.
        /// </summary>
        public async Task Finish()
        {
            try
            {
                dialogService.ShowProgress("Loading, please wait...");

                var response = await this.ticketsRepository.Finish(this.Form.TicketId, contextViewModel.Driver.DriverId);

                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    var navigationParameters = new NavigationParameters();
                    navigationParameters.Add("ticketId", this.Form.TicketId);

                    await this.NavigationService.GoBackAsync(navigationParameters);
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                }
            }
            catch (Exception ex)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"), resourcesService.GetResource("UnknownErrorMessage"), "OK");
                metricsService.TrackException(ex);
            }
            finally
            {
                dialogService.HideProgress();
            }
        }

        /// <summary>
        /// Creates the ticket on the first save of a new ticket, then saves the selected step's
        /// answers; returns true only when the answers were stored.
        /// </summary>
        public async Task<bool> Save()
        {
            if (this.IsCreatedTicket || this.IsEditingTicket)
            {
                return await this.SaveAnswers();
            }
            else
            {
                return await this.CreateTicket();
            }
        }

        /// <summary>
        /// Registers the ticket id with the client id and driver id, then chains straight into
        /// SaveAnswers. Any failure returns false and leaves IsCreatedTicket false, so the next
        /// Save tries to create again.
        /// </summary>
        private async Task<bool> CreateTicket()
        {
            try
            {
                dialogService.ShowProgress("Loading, please wait...");

                var response = await this.ticketsRepository.CreateTicket(this.Form.TicketId, resourcesService.GetSetting("ClientId"), contextViewModel.Driver.DriverId);

                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    // Set before saving answers, so a failing answer save does not lead to a
                    // second create on retry.
                    this.IsCreatedTicket = true;

                    return await this.SaveAnswers();
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                }
            }
            catch (Exception ex)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"), resourcesService.GetResource("UnknownErrorMessage"), "OK");
                metricsService.TrackException(ex);
            }
            finally
            {
                dialogService.HideProgress();
            }

            return false;
        }

        /// <summary>
        /// Turns the selected step's controls into one save request, flagged with the step's
        /// FinalStep value, and posts it for the current ticket. Returns true on a success status;
        /// errors are shown to the user and give false.
        /// </summary>
        private async Task<bool> SaveAnswers()
        {
            try
            {
                dialogService.ShowProgress("Loading, please wait...");

                var controls = ViewModelHelper.GetControlsRequest(this.SelectedStep.StepDetail);
                var stepRequest = ViewModelHelper.GetStepSavingRequest(this.SelectedStep.StepDetail.Id, contextViewModel.Driver.DriverId, resourcesService.GetSetting("ClientId"), this.SelectedStep.FinalStep, controls);

                // The facility value is copied before the request is sent, so FacilityId changes
                // even when the save fails. A step without a "facility" control leaves the earlier
                // value in place.
                var facilityId = controls.FirstOrDefault(x => x.Key == "facility")?.Value;

                if (facilityId != null)
                {
                    this.FacilityId = facilityId;
                }

                var response = await this.ticketsRepository.SaveStepControls(stepRequest, this.Form.TicketId);

                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                }
            }
            catch (Exception ex)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"), resourcesService.GetResource("UnknownErrorMessage"), "OK");
                metricsService.TrackException(ex);
            }
            finally
            {
                dialogService.HideProgress();
            }

            return false;
        }

        /// <summary>
        /// Runs once when the page is created. Only the presence of "IsReadOnly" matters, not its
        /// value, and it is read first because GetForm passes IsReadOnly into SetForm. With a
        /// "TicketId" the existing ticket's form is loaded and, unless read-only, the page is in
        /// edit mode; without one, a blank form is requested with a null ticket id.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("IsReadOnly"))
            {
                this.IsReadOnly = true;
            }

            if (parameters.ContainsKey("TicketId"))
            {
                this.IsEditingTicket = !this.IsReadOnly;

                await this.GetForm(parameters["TicketId"].ToString());
            }
            else
            {
                await this.GetForm();
            }
        }

        /// <summary>
        /// Subscribes each time the page is shown; OnNavigatedFrom removes both subscriptions, so
        /// the two calls must stay paired. The CheckTextServiceEvent token is stored on the shared
        /// ContextViewModel because Unsubscribe needs it.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            this.contextViewModel.CheckTextServiceToken = this.eventAggregator.GetEvent<CheckTextServiceEvent>()
                                        .Subscribe(async (c) => await this.CheckTextService(c));

            this.eventAggregator.GetEvent<ControlValueUpdatedEvent>().Subscribe(ControlValueUpdated);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            this.eventAggregator.GetEvent<CheckTextServiceEvent>().Unsubscribe(this.contextViewModel.CheckTextServiceToken);
            // This event is removed by its delegate rather than a token, which works because the
            // same method group was subscribed.
            this.eventAggregator.GetEvent<ControlValueUpdatedEvent>().Unsubscribe(ControlValueUpdated);
        }

        /// <summary>
        /// Writes the validity flag that matches the control's shipment key and ignores every other
        /// key. The default of false means a call with one argument marks the shipment invalid.
        /// </summary>
        private void ValidateShipmentNumbers(ControlViewModel control, bool isValid = false)
        {
            if (control.Key.ToLower().Equals(this.InBoundShipmentKey.ToLower()))
            {
                this.InBoundShipmentIsValid = isValid;
            }
            else if (control.Key.ToLower().Equals(this.OutBoundShipmentKey.ToLower()))
            {
                this.OutBoundShipmentIsValid = isValid;
            }
        }

        /// <summary>
        /// Shows or hides the fuel level section held by ViewModelHelper and makes its first
        /// control required only while shown. When hiding, the required marker is cleared too, so a
        /// hidden control is not left highlighted. Nothing happens if no such section is loaded;
        /// the section needs at least one control.
        /// </summary>
        private void SetFuelTankSectionVisibility(bool isVisible)
        {
            if (ViewModelHelper.FuelLevelSection != null)
            {
                ViewModelHelper.FuelLevelSection.Height = isVisible ? "-1" : "0";
                ViewModelHelper.FuelLevelSection.Controls[0].Required = isVisible;

                if (!isVisible)
                {
                    ViewModelHelper.FuelLevelSection.Controls[0].ShowRequired = isVisible;
                }
            }
        }

        /// <summary>
        /// The fuel section is shown only for the outbound control when the shipment data holds a
        /// "live load" entry whose value is "yes", both compared case-insensitively. Every other
        /// case hides it, including a successful inbound check. So whichever shipment was checked
        /// last decides the section's state.
        /// </summary>
        private void ValidateFuelTankSection(ControlViewModel control, ObservableCollection<ShipmentViewModel> shipmentInfo = null)
        {
            if (shipmentInfo != null && control.Key.ToLower().Equals(this.OutBoundShipmentKey.ToLower()))
            {
                var hasLiveLoad = shipmentInfo.Any(si => si.Key.ToLower().Equals("live load") && si.Value.ToLower().Equals("yes"));

                if (hasLiveLoad)
                {
                    this.SetFuelTankSectionVisibility(true);
                }
                else
                {
                    this.SetFuelTankSectionVisibility(false);
                }
            }
            else
            {
                this.SetFuelTankSectionVisibility(false);
            }
        }

        /// <summary>
        /// Sets Required on every control in the trailer pick-up section whose key matches
        /// "refrigeratedpickup" case-insensitively. Controls with a null or empty key are skipped
        /// before ToLower is called. When the requirement is dropped, ShowRequired is cleared so no
        /// marker is left behind.
        /// </summary>
        private void SetRefrigeratedPickUpRequiredProperty(bool isRequired)
        {
            ViewModelHelper.TrailerInfoPickUpSection.Controls.ForEach(control =>
            {
                if (!string.IsNullOrEmpty(control.Key) && control.Key.ToLower().Equals("refrigeratedpickup"))
                {
                    control.Required = isRequired;

                    if (!isRequired)
                    {
                        control.ShowRequired = false;
                    }
                }
            });
        }

        /// <summary>
        /// Don't allow Refrigerated answer to be NULL if Live Load is YES and Reefers is YES
        /// </summary>
        private void ValidateRefrigeratedPickUp(ControlViewModel control, ObservableCollection<ShipmentViewModel> shipmentInfo = null)
        {
            // Unlike the fuel rule, a call without shipment data or for a non-outbound control
            // changes nothing, so a failed check keeps the previous requirement. Example: live
            // load "yes" with reefers "no" clears the requirement; both "yes" sets it.
            if (shipmentInfo != null && control.Key.ToLower().Equals(this.OutBoundShipmentKey.ToLower()))
            {
                var hasLiveLoad = shipmentInfo.Any(si => si.Key.ToLower().Equals("live load") && si.Value.ToLower().Equals("yes"));

                if (hasLiveLoad)
                {
                    var hasReefer = shipmentInfo.Any(si => si.Key.ToLower().Equals("reefers") && si.Value.ToLower().Equals("yes"));

                    if (hasReefer)
                    {
                        this.SetRefrigeratedPickUpRequiredProperty(true);
                    }
                    else
                    {
                        this.SetRefrigeratedPickUpRequiredProperty(false);
                    }
                }
                else
                {
                    this.SetRefrigeratedPickUpRequiredProperty(false);
                }
            }
        }

        /// <summary>
        /// Sends the control's current value, its Url, the ticket id and FacilityId to the text
        /// service, and uses the reply to update the control, the shipment validity flags, the fuel
        /// and reefer rules, and the Next button. IsLoaded is reset first and is set true again
        /// only on success. GetStepDetail passes hasProgress false because it already shows its own
        /// overlay.
        /// </summary>
        private async Task CheckTextService(ControlViewModel control, bool hasProgress = true)
        {
            try
            {
                control.IsLoaded = false;

                if (hasProgress)
                {
                    dialogService.ShowProgress("Loading, please wait...");
                }

                var response = await this.ticketsRepository.GetTextService(this.Form.TicketId, control.CurrentValue, control.Url, FacilityId);

                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    // On success the shipments are applied to both section rules before being
                    // stored on the control, and the shipment key is marked valid.
                    var shipments = ViewModelHelper.SetShipments(response.Data);

                    this.ValidateFuelTankSection(control, shipments);
                    this.ValidateRefrigeratedPickUp(control, shipments);

                    control.IsLoaded = true;
                    control.TextServiceValues = shipments;
                    this.ValidateShipmentNumbers(control, true);
                    this.IsNextButtonVisible = true;
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                    control.TextServiceValues = null;

                    // A missing custom error becomes an empty string, which never matches the
                    // accepted message below.
                    var errorMessage = response.CustomError?.Message ?? "";
                    var outboundErrorMessage = "Shipment is not ready to be picked up.";

                    // This one error text, compared case-insensitively, is accepted as a valid
                    // outcome: the key is marked valid and Next stays visible. Any other error
                    // marks it invalid and flags the control. Both paths hide the fuel section and
                    // leave the reefer rule unchanged, since no shipment data is passed.
                    if (string.Equals(errorMessage.ToLower(), outboundErrorMessage.ToLower()))
                    {
                        this.IsNextButtonVisible = true;
                        control.ShowRequired = false;
                        this.ValidateShipmentNumbers(control, true);
                        this.ValidateFuelTankSection(control);
                        this.ValidateRefrigeratedPickUp(control);
                    }
                    else
                    {
                        control.ShowRequired = true;
                        this.ValidateShipmentNumbers(control);
                        this.ValidateFuelTankSection(control);
                        this.ValidateRefrigeratedPickUp(control);
                    }
                }
            }
            catch (Exception ex)
            {
                // The number could not be checked, so its shipment key is no longer valid.
                this.ValidateShipmentNumbers(control);
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"), resourcesService.GetResource("UnknownErrorMessage"), "OK");
                metricsService.TrackException(ex);
            }
            finally
            {
                if (hasProgress)
                {
                    dialogService.HideProgress();
                }
            }
        }

        /// <summary>
        /// Any value change from any control makes the Next button visible; which control changed
        /// is not looked at.
        /// </summary>
        private void ControlValueUpdated(ControlViewModel control)
        {
            this.CheckNextButtonVisibility();
        }

        /// <summary>
        /// Loads the client's form, or a specific ticket's form when ticketId is given, and builds
        /// Form with the current read-only state. On failure Form keeps its previous value, which
        /// on first load is null.
        /// </summary>
        private async Task GetForm(string ticketId = null)
        {
            try
            {
                dialogService.ShowProgress("Loading, please wait...");

                var response = await this.clientRepository.GetFormByClientId(resourcesService.GetSetting("ClientId"), ticketId);

                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    this.Form = ViewModelHelper.SetForm(response.Data, this.IsReadOnly);
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                }
            }
            catch (Exception ex)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"), resourcesService.GetResource("UnknownErrorMessage"), "OK");
                metricsService.TrackException(ex);
            }
            finally
            {
                dialogService.HideProgress();
            }
        }

        /// <summary>
        /// Loads one step's detail into SelectedStep, so SelectedStep must be set before the call.
        /// Steps "1" and "2" get fixed labels and show Next, and step "2" is also kept in
        /// Step2Details. Two passes follow over the sections: the first reads the facility, and the
        /// second re-checks every prefilled text-service control. Running them in this order means
        /// each check sends the facility even when its control comes before the facility control.
        /// </summary>
        public async Task GetStepDetail(string stepId)
        {
            try
            {
                dialogService.ShowProgress("Loading, please wait...");

                var response = await this.clientRepository.GetStepDetail(resourcesService.GetSetting("ClientId"), stepId, this.Form.TicketId);

                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    this.SelectedStep.StepDetail = ViewModelHelper.SetStepDetail(response.Data, eventAggregator, this.IsReadOnly);
                    if (stepId == "1")
                    {
                        this.SelectedStep.StepDetail.Label = "Welcome! You're 5 minutes away to be ready to go!";
                        this.IsNextButtonVisible = true;
                    }
                    else if (stepId == "2")
                    {
                        Step2Details = response.Data;
                        this.SelectedStep.StepDetail.Label = "Great! we are almost ready to go!";
                        this.IsNextButtonVisible = true;
                    }
                    foreach (var section in SelectedStep.StepDetail.Sections)
                    {
                        if (section.Controls != null)
                        {
                            foreach (var control in section.Controls)
                            {
                                if (control.Key == "facility")
                                {
                                    FacilityId = control.CurrentValue;
                                }
                            }
                        }
                    }
                    foreach (var section in SelectedStep.StepDetail.Sections)
                    {
                        if (section.Controls != null)
                        {
                            foreach (var control in section.Controls)
                            {
                                if (control.Type == "text|service" && !string.IsNullOrEmpty(control.CurrentValue))
                                {
                                    // Checks run one after another without their own overlay, so
                                    // prefilled shipment numbers on an edited ticket set the
                                    // validity flags that Validate will read.
                                    await CheckTextService(control, false);
                                }
                            }
                        }
                    }
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                }
            }
            catch (Exception ex)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"), resourcesService.GetResource("UnknownErrorMessage"), "OK");
                metricsService.TrackException(ex);
            }
            finally
            {
                dialogService.HideProgress();
            }
        }
    }
}
