/*
 * A form-field view model that holds a field's display settings, its current value and an optional
 * list of entered or selectable items, and reports changes through the event aggregator it is
 * given. Every setter raises PropertyChanged only when the value really changes. Changes to
 * CurrentValue and SealNumberText clear IsLoaded and publish ControlValueUpdatedEvent with this
 * control. For list entry, text typed into SealNumberText is committed by AddDataCommand into Data
 * and copied to CurrentValue, and RemoveData undoes a commit. For "text|service" fields,
 * CheckTextServiceCommand publishes CheckTextServiceEvent once a value exists, and
 * ClearTextServiceCommand discards the returned TextServiceValues.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using System.Collections.ObjectModel;
    using Events;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class ControlViewModel : BindableBase
    {
        /// <summary>
        /// The only way this control tells other code about value changes or service checks. It is
        /// set once in the constructor and used by the CurrentValue, SealNumberText and
        /// CheckTextService paths.
        /// </summary>
        readonly IEventAggregator eventAggregator;

        string label;
        string type;
        string placeholder;
        string warningMessage;
        bool fuelCheckDriver;
        int? min;
        int? max;
        bool required;
        ObservableCollection<DataViewModel> data;
        string key;
        bool? single;
        string url;
        bool isReadOnly;
        bool isVisible;
        /// <summary>
        /// The committed value that the rest of the form reads. It is written by binding, by
        /// SelectedData, by AddData and by RemoveData.
        /// </summary>
        string currentValue;
        /// <summary>
        /// Pending entry text that AddData turns into a Data item.
        /// </summary>
        string sealNumberText;
        /// <summary>
        /// Cleared on every real change of either text value; nothing in this class sets it back to
        /// true.
        /// </summary>
        bool isLoaded;
        bool hasError;
        string errorMessage;
        ObservableCollection<ShipmentViewModel> textServiceValues;
        string mobile;
        bool showRequired;
        bool showControlToFocus;
        bool isSelected;
        /// <summary>
        /// Backing field of the private selectedData property, which SelectedData goes through.
        /// </summary>
        DataViewModel selectedDataValue;

        /// <summary>
        /// The aggregator must not be null, because the first real change of CurrentValue or
        /// SealNumberText calls GetEvent on it.
        /// </summary>
        public ControlViewModel(IEventAggregator eventAggregator) => this.eventAggregator = eventAggregator;
        
        public string Label
        {
            get => label;
            set
            {
                // Ordinal comparison with an early return means that assigning an identical string
                // raises no notification. The same guard pattern is used by every setter in these
                // view models.
                if (string.Equals(label, value, StringComparison.Ordinal)) return;
                label = value;
                OnPropertyChanged(nameof(Label));
            }
        }
        public string Type
        {
            get => type;
            set
            {
                if (string.Equals(type, value, StringComparison.Ordinal)) return;
                type = value;
                OnPropertyChanged(nameof(Type));
            }
        }
        public string Placeholder
        {
            get => placeholder;
            set
            {
                if (string.Equals(placeholder, value, StringComparison.Ordinal)) return;
                placeholder = value;
                OnPropertyChanged(nameof(Placeholder));
            }
        }
        public string WarningMessage
        {
            get => warningMessage;
            set
            {
                if (string.Equals(warningMessage, value, StringComparison.Ordinal)) return;
                warningMessage = value;
                OnPropertyChanged(nameof(WarningMessage));
            }
        }
        public bool FuelCheckDriver
        {
            get => fuelCheckDriver;
            set
            {
                if (fuelCheckDriver == value) return;
                fuelCheckDriver = value;
                OnPropertyChanged(nameof(FuelCheckDriver));
            }
        }
        public int? Min
        {
            get => min;
            set
            {
                // With a nullable int, null differs from 0, so moving Min from null to 0 still
                // notifies.
                if (min == value) return;
                min = value;
                OnPropertyChanged(nameof(Min));
            }
        }
        public int? Max
        {
            get => max;
            set
            {
                if (max == value) return;
                max = value;
                OnPropertyChanged(nameof(Max));
            }
        }
        public bool Required
        {
            get => required;
            set
            {
                if (required == value) return;
                required = value;
                OnPropertyChanged(nameof(Required));
            }
        }
        public ObservableCollection<DataViewModel> Data
        {
            get => data;
            set
            {
                // Equals compares collection references here, so adding to or removing from the
                // existing collection does not pass through this setter.
                if (Equals(data, value)) return;
                data = value;
                // Re-raising AddDataCommand makes bindings read that property again, and each read
                // builds a fresh DelegateCommand.
                OnPropertyChanged(nameof(AddDataCommand));
                OnPropertyChanged(nameof(Data));
            }
        }
        public string Key
        {
            get => key;
            set
            {
                if (string.Equals(key, value, StringComparison.Ordinal)) return;
                key = value;
                OnPropertyChanged(nameof(AddDataCommand));
                OnPropertyChanged(nameof(Key));
            }
        }
        public bool? Single
        {
            get => single;
            set
            {
                // Null, true and false are three distinct states, so any move between them
                // notifies.
                if (single == value) return;
                single = value;
                OnPropertyChanged(nameof(Single));
            }
        }
        public string Url
        {
            get => url;
            set
            {
                if (string.Equals(url, value, StringComparison.Ordinal)) return;
                url = value;
                OnPropertyChanged(nameof(Url));
            }
        }
        public bool IsReadOnly
        {
            get => isReadOnly;
            set
            {
                if (isReadOnly == value) return;
                isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value) return;
                isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
        public string CurrentValue
        {
            get => currentValue;
            set
            {
                if (string.Equals(currentValue, value, StringComparison.Ordinal)) return;
                currentValue = value;
                // Re-raised so that bindings fetch a new command instance after the value changes.
                OnPropertyChanged(nameof(CheckTextServiceCommand));
                OnPropertyChanged(nameof(CurrentValue));
                // Reached only after the equality guard, so only a real change marks the control
                // as not loaded.
                IsLoaded = false;
                // A field whose Type is exactly "text|service" publishes nothing here; its value
                // goes out only through CheckTextService. A field with Type "text" publishes on
                // every change.
                if(Type != "text|service")
                eventAggregator.GetEvent<ControlValueUpdatedEvent>().Publish(this);
            }
        }
        public string SealNumberText
        {
            get => sealNumberText;
            set
            {
                // The raw input is compared against the stored text, which has already been
                // cleaned. For example, stored "AB12" and input "AB-12" differ, so the input is
                // cleaned back to "AB12", and notifications and the event still fire.
                if (string.Equals(sealNumberText, value, StringComparison.Ordinal)) return;

                // For the sealNumber key, every character that is not an ASCII letter or digit is
                // removed and at most 12 are kept: "ab-12 cd!" becomes "ab12cd", and
                // "ABCDEFGHIJKLMNO" becomes "ABCDEFGHIJKL". Regex.Replace rejects null, so a null
                // value for this key throws.
                if( Key == "sealNumber" )
                {
                    var r = new Regex("[^a-zA-Z0-9]");
                    value = new string(r.Replace(value, "").Take(12).ToArray());
                }
                
                sealNumberText = value;
                OnPropertyChanged(nameof(AddDataCommand));
                OnPropertyChanged(nameof(SealNumberText));
                IsLoaded = false;
                // Unlike CurrentValue, this text publishes whatever the Type is.
                eventAggregator.GetEvent<ControlValueUpdatedEvent>().Publish(this);
            }
        }
        public bool IsLoaded
        {
            get => isLoaded;
            set
            {
                if (isLoaded == value) return;
                isLoaded = value;
                OnPropertyChanged(nameof(IsLoaded));
            }
        }
        public bool HasError
        {
            get => hasError;
            set
            {
                if (hasError == value) return;
                hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }
        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                if (string.Equals(errorMessage, value, StringComparison.Ordinal)) return;
                errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }
        public ObservableCollection<ShipmentViewModel> TextServiceValues
        {
            get => textServiceValues;
            set
            {
                if (Equals(textServiceValues, value)) return;
                textServiceValues = value;
                OnPropertyChanged(nameof(TextServiceValues));
            }
        }
        public string Mobile
        {
            get => mobile;
            set
            {
                if (string.Equals(mobile, value, StringComparison.Ordinal)) return;
                mobile = value;
                OnPropertyChanged(nameof(Mobile));
            }
        }
        public bool ShowRequired
        {
            get => showRequired;
            set
            {
                if (showRequired == value) return;
                showRequired = value;
                OnPropertyChanged(nameof(ShowRequired));
            }
        }
        public bool ShowControlToFocus
        {
            get => showControlToFocus;
            set
            {
                if (showControlToFocus == value) return;
                showControlToFocus = value;
                OnPropertyChanged(nameof(ShowControlToFocus));
            }
        }
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        /// <summary>
        /// Private path that stores the selection and raises notifications under both the public
        /// and private names.
        /// </summary>
        DataViewModel selectedData
        {
            get => selectedDataValue;
            set
            {
                if (Equals(selectedDataValue, value)) return;
                selectedDataValue = value;
                OnPropertyChanged(nameof(SelectedData));
                OnPropertyChanged(nameof(selectedData));
            }
        }
        public DataViewModel SelectedData { get => selectedData;
            set {
                if (Equals(SelectedData, value)) return;
                // Goes through the private property so that the backing field and both
                // notifications are updated before CurrentValue changes.
                selectedData = value;
                // Choosing an item copies its Value into CurrentValue, which publishes the change
                // event for non-service fields; clearing the selection clears the value.
                CurrentValue = value?.Value;
                OnPropertyChanged(nameof(SelectedData));
            }
        }

        /// <summary>
        /// No CanExecute is supplied, so the command is always enabled.
        /// </summary>
        public DelegateCommand AddDataCommand => new DelegateCommand(AddData);

        public DelegateCommand CheckTextServiceCommand => new DelegateCommand(CheckTextService);

        public DelegateCommand ClearTextServiceCommand => new DelegateCommand(ClearTextService);

        /// <summary>
        /// Commits the pending text. For example, with SealNumberText "AB12" and Data null, Data
        /// becomes ["AB12"], CurrentValue becomes "AB12", SealNumberText becomes empty, and for the
        /// sealNumber key IsVisible stays true because 1 &lt; 12.
        /// </summary>
        void AddData()
        {
            if( Data == null )
            {
                // Created on first use; assigning through the property raises the Data and
                // AddDataCommand notifications.
                Data = new ObservableCollection<DataViewModel>();
            }

            // Blank or whitespace-only text adds nothing, but the visibility check below still
            // runs.
            if( !string.IsNullOrWhiteSpace(SealNumberText) )
            {
                Data.Add(new DataViewModel { Value = SealNumberText });
                // CurrentValue holds only the most recent entry, not the whole list. Clearing the
                // buffer afterwards publishes ControlValueUpdatedEvent once more.
                CurrentValue = SealNumberText;
                SealNumberText = string.Empty;
                ShowRequired = false;
                ShowControlToFocus = false;
            }

            if( Key == "sealNumber" )
            {
                // Reaching 12 entries hides the entry control; for example, adding the 12th item
                // sets IsVisible to false.
                IsVisible = Data.Count < 12;
            }
        }

        /// <summary>
        /// Data must already exist. Removing an item that is not in the list leaves the count
        /// unchanged, but the checks below still run.
        /// </summary>
        public void RemoveData(DataViewModel selectedItem)
        {
            Data.Remove(selectedItem);

            if( Key == "sealNumber" )
            {
                IsVisible = Data.Count < 12;
            }

            // An emptied list raises the required and focus flags again and sets CurrentValue to
            // the pending buffer text, which is empty right after a commit.
            if( Data.Count == 0 )
            {
                ShowRequired = true;
                ShowControlToFocus = true;
                CurrentValue = SealNumberText;
            }
        }

        /// <summary>
        /// Clears the required flag first, so that a check on a filled value hides the warning.
        /// </summary>
        void CheckTextService()
        {
            ShowRequired = false;
            // IsNullOrEmpty lets a value of " " through, so whitespace is still published for
            // checking.
            if ( string.IsNullOrEmpty(CurrentValue) )
            {
                ShowRequired = true;
                ShowControlToFocus = true;
                return;
            }
            eventAggregator.GetEvent<CheckTextServiceEvent>().Publish(this);
        }

        /// <summary>
        /// Drops the service results and asks for input again; CurrentValue is left as it is.
        /// </summary>
        void ClearTextService()
        {
            TextServiceValues = null;
            ShowRequired = true;
            ShowControlToFocus = true;
        }
    }
}
