/*
 * Holds a rider's profile as settable properties with no logic of its own. It has both Phone and
 * PhoneNo. BirthDate can be null, unlike CreatedOn.
 */
using System;

namespace ExpressDriver.DataModels
{
    /// <summary>
    /// A rider's record; TrustedContactModel builds on it.
    /// </summary>
    public class RiderModel
    {
        public string UID { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string PhoneNo { get; set; }
        public string Status { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ProfileUrl { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string Address { get; set; }
        public string State { get; set; }
        public string SigininMethod { get; set; }
        public double CancelBalance { get; set; }
    }
}
