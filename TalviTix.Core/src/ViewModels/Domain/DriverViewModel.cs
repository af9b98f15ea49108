/*
 * A bindable record of a driver's identity, licence, contact and sign-in details. It stores each
 * field as given and raises change notifications only when a value really changes. FullName is
 * computed from FirstName and LastName rather than stored, so the setters of those two names also
 * announce FullName to keep bound displays current. No setter here validates or reformats its
 * input.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using Prism.Mvvm;
    using System;

    public class DriverViewModel : BindableBase
    {
        string driverId;
        string firstName;
        string lastName;
        string gender;
        /// <summary>
        /// Holds default(DateTime), which is DateTime.MinValue, until a value is assigned.
        /// </summary>
        DateTime dob;
        string licenseNumber;
        string phoneNumber;
        string countryCode;
        string email;
        string avatar;
        string password;
        string licenseStateCode;
        string licensePlate;
        string oldPassword;

        public string DriverId
        {
            get => driverId;
            set
            {
                if (string.Equals(driverId, value, StringComparison.Ordinal)) return;
                driverId = value;
                OnPropertyChanged(nameof(DriverId));
            }
        }
        public string FirstName
        {
            get => firstName;
            set
            {
                if (string.Equals(firstName, value, StringComparison.Ordinal)) return;
                firstName = value;
                // FullName has no setter of its own, so this notification is the only thing that
                // refreshes bindings to it when the first name changes.
                OnPropertyChanged(nameof(FullName));
                OnPropertyChanged(nameof(FirstName));
            }
        }
        public string LastName
        {
            get => lastName;
            set
            {
                if (string.Equals(lastName, value, StringComparison.Ordinal)) return;
                lastName = value;
                // Same refresh for FullName as in FirstName, this time for last-name changes.
                OnPropertyChanged(nameof(FullName));
                OnPropertyChanged(nameof(LastName));
            }
        }
        /// <summary>
        /// Interpolation turns null into empty text, so FirstName "Ana" with LastName null gives
        /// "Ana " with a trailing space, and two null names give a single space.
        /// </summary>
        public string FullName { get => $"{FirstName} {LastName}"; }
        public string Gender
        {
            get => gender;
            set
            {
                if (string.Equals(gender, value, StringComparison.Ordinal)) return;
                gender = value;
                OnPropertyChanged(nameof(Gender));
            }
        }
        public DateTime Dob
        {
            get => dob;
            set
            {
                // DateTime equality compares ticks only and ignores Kind, so assigning the same
                // instant with a different Kind raises no notification.
                if (DateTime.Equals(dob, value)) return;
                dob = value;
                OnPropertyChanged(nameof(Dob));
            }
        }
        public string LicenseNumber
        {
            get => licenseNumber;
            set
            {
                if (string.Equals(licenseNumber, value, StringComparison.Ordinal)) return;
                licenseNumber = value;
                OnPropertyChanged(nameof(LicenseNumber));
            }
        }
        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                if (string.Equals(phoneNumber, value, StringComparison.Ordinal)) return;
                phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }
        public string CountryCode
        {
            get => countryCode;
            set
            {
                if (string.Equals(countryCode, value, StringComparison.Ordinal)) return;
                countryCode = value;
                OnPropertyChanged(nameof(CountryCode));
            }
        }
        public string Email
        {
            get => email;
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal)) return;
                email = value;
                OnPropertyChanged(nameof(Email));
            }
        }
        public string Avatar
        {
            get => avatar;
            set
            {
                if (string.Equals(avatar, value, StringComparison.Ordinal)) return;
                avatar = value;
                OnPropertyChanged(nameof(Avatar));
            }
        }
        /// <summary>
        /// Stored as plain text like every other field, and notifies on change.
        /// </summary>
        public string Password
        {
            get => password;
            set
            {
                if (string.Equals(password, value, StringComparison.Ordinal)) return;
                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }
        public string LicenseStateCode
        {
            get => licenseStateCode;
            set
            {
                // Uses the same ordinal guard as the other string setters; a change in letter
                // case, such as "ca" to "CA", counts as a change.
                if( string.Equals(licenseStateCode, value, StringComparison.Ordinal) ) return;
                licenseStateCode = value;
                OnPropertyChanged(nameof(LicenseStateCode));
            }
        }
        public string LicensePlate
        {
            get => licensePlate;
            set
            {
                if (string.Equals(licensePlate, value, StringComparison.Ordinal)) return;
                licensePlate = value;
                OnPropertyChanged(nameof(LicensePlate));
            }
        }
        /// <summary>
        /// A separate field from Password, so both can be held at the same time.
        /// </summary>
        public string OldPassword
        {
            get => oldPassword;
            set
            {
                if (string.Equals(oldPassword, value, StringComparison.Ordinal)) return;
                oldPassword = value;
                OnPropertyChanged(nameof(OldPassword));
            }
        }
    }
}
