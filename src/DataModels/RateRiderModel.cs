using System;

namespace ExpressDriver.DataModels
{
    /// <summary>
    /// The driver's rating of a rider, as RateRiderEventListener writes it.
    /// </summary>
    public class RateRiderModel
    {
        public string RateID { get; set; }
        public string RiderID { get; set; }
        public string RiderName { get; set; }
        public string RiderProfile { get; set; }
        public string DriverID { get; set; }
        public string DriverName { get; set; }
        public float RatingValue { get; set; }
        public string RateDetail { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
