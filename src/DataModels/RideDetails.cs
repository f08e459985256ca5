/*
 * Carries one ride between the trip screens as settable properties with no logic. MainActivity
 * changes the status, fare, destination and outstanding balance of its current ride in place. The
 * payment and rating dialogs get that same instance, so they see those changes.
 */
using System;

namespace ExpressDriver.DataModels
{
    /// <summary>
    /// The ride the trip screens work on, as TripDetailModel.ToRideDetails fills it.
    /// </summary>
    public class RideDetails
    {
        public string RideId { get; set; }
        public string RiderId { get; set; }
        public string RiderName { get; set; }
        public string RiderPhone { get; set; }
        public string RiderProfile { get; set; }
        /// <summary>
        /// Holds AppConstant.TRIP_STATUS_* values; MainActivity sets this before it writes each new
        /// status to the database.
        /// </summary>
        public string Status { get; set; }
        public string PickupAddress { get; set; }
        public string DestinationAddress { get; set; }
        public double PickupLat { get; set; }
        public double PickupLng { get; set; }
        /// <summary>
        /// Replaced in place when the rider changes the destination, after which the route is
        /// redrawn.
        /// </summary>
        public double DestinationLat { get; set; }
        public double DestinationLng { get; set; }
        public double DriverLocationLat { get; set; }
        public double DriverLocationLng { get; set; }
        public double CancelBalance { get; set; }
        public int BalancedCleared { get; set; }
        public string DistanceString { get; set; }
        public double DistanceValue { get; set; }
        public string DurationString { get; set; }
        public double DurationValue { get; set; }
        public double EstimateFare { get; set; }
        /// <summary>
        /// Trip updates overwrite this with the database fare until the status is ended.
        /// </summary>
        public double TripFare { get; set; }
        public double TripTollsCount { get; set; }
        public double TripTollsFare { get; set; }
        public double TripRiderDiscount { get; set; }
        /// <summary>
        /// Copied from the rider's cancel balance while the trip runs; above 0, the rider's cancel
        /// balance is reset after payment.
        /// </summary>
        public double TripOutstandingBalance { get; set; }
        public double TripTotalFare { get; set; }
        public double TripTaxFare { get; set; }
        public double TripTaxValue { get; set; }
        public bool HasStop1 { get; set; }
        public double Stop1LocationLat { get; set; }
        public double Stop1LocationLng { get; set; }
        public string Stop1Address { get; set; }
        public string Stop1Status { get; set; }
        public DateTime? Stop1ArrivalTime { get; set; }
        public DateTime? Stop1ResumeTrip { get; set; }
        public double Stop1FareValue { get; set; }
        public double Stop1TotalFare { get; set; }
        public bool HasStop2 { get; set; }
        public double Stop2LocationLat { get; set; }
        public double Stop2LocationLng { get; set; }
        public string Stop2Address { get; set; }
        public string Stop2Status { get; set; }
        public DateTime? Stop2ArrivalTime { get; set; }
        public DateTime? Stop2ResumeTrip { get; set; }
        public double Stop2FareValue { get; set; }
        public double Stop2TotalFare { get; set; }
        public string VehicleBrand { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleColor { get; set; }
    }
}
