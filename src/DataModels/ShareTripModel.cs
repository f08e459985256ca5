/*
 * Plain data for sharing a trip: the trip, rider and driver identities with both addresses and the
 * trip date, all settable and without logic.
 */
using System;

namespace ExpressDriver.DataModels
{
    /// <summary>
    /// The trip-sharing payload that TripDetailModel.ToShareTrip builds.
    /// </summary>
    public class ShareTripModel
    {
        public string TripUID { get; set; }
        public string RiderUID { get; set; }
        public string RiderFullName { get; set; }
        public string RiderPhone { get; set; }
        public string PickupAddress { get; set; }
        public string DestinationAddress { get; set; }
        public string DriverUID { get; set; }
        public string DriverFullName { get; set; }
        public string DriverPhone { get; set; }
        public DateTime TripDate { get; set; }
    }
}
