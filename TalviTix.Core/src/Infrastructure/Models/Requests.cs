/*
 * Holds the bodies the app sends to the backend: a driver's profile for sign-up and edits, and one
 * form step's answers as key and value pairs. DriverRepository posts or puts Driver as it stands,
 * and TicketsRepository posts StepRequest to the ticket's steps path.
 */
using System;
using System.Collections.Generic;

namespace TalviTix.Infrastructure.Models
{
    /// <summary>
    /// A driver's profile as the backend sends and takes it.
    /// </summary>
    public class Driver
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Avatar { get; set; }
        public DateTime Dob { get; set; }
        public string Email { get; set; }
        public string CountryCode { get; set; }
        public string Gender { get; set; }
        public string LicenseNumber { get; set; }
        public string LicenseStateCode { get; set; }
        public string LicensePlate { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Password and OldPassword travel in the same object as the profile fields.
        /// </summary>
        public string Password { get; set; }
        public string OldPassword { get; set; }
    }

    /// <summary>
    /// The answers of one step of a ticket's form.
    /// </summary>
    public class StepRequest
    {
        public string StepId { get; set; }
        public string DriverId { get; set; }
        public string ClientId { get; set; }
        public bool FinalStep { get; set; }
        public List<ControlRequest> Controls { get; set; }
    }

    public class ControlRequest
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
