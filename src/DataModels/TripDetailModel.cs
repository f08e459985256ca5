/*
 * Turns one Firebase trip node into a flat set of typed properties, then hands that data to other
 * screens as a RideDetails or a ShareTripModel. The snapshot constructor reads each child key only
 * when it is present. Text values are copied as they are, numbers are parsed with the invariant
 * culture, timestamps go through UtilityHelper.ConvertToDateTime, and nested nodes become
 * TrustedContactModel and RateDriverModel lists. All parsing runs in one try block, so the first
 * exception stops it and leaves a partly filled model, with the error logged to App Center.
 * TripFareDetail holds the fare and distance subset under the same property names.
 */
using ExpressDriver.Helpers;
using Firebase.Database;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ExpressDriver.DataModels
{
    /// <summary>
    /// One trip as read from the database. Keys that are missing leave their property at its
    /// default: null for text and lists, 0 for numbers, false for flags.
    /// </summary>
    public class TripDetailModel
    {
        /// <summary>
        /// Taken from the snapshot's own key, not from a child value.
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// Read with no HasChild check. A null child value becomes an empty string through
        /// Convert.ToString.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Stays at default(DateTime) when created_at cannot be converted.
        /// </summary>
        public DateTime CreatedOn { get; set; }

        public string DriverUID { get; set; }

        public string DriverFullName { get; set; }

        public string DriverPhone { get; set; }
        /// <summary>
        /// Read from driver_profileUrl.
        /// </summary>
        public  string DriverProfileUrl { get; set; }

        public string DriverCarPlateNo { get; set; }


        public string RiderUID { get; set; }

        public string RiderFullName { get; set; }

        public string RiderPhone { get; set; }
        /// <summary>
        /// Read from rider_profileUrl and passed on by ToRideDetails.
        /// </summary>
        public string RiderProfile { get; set; }


        public string PaymentMethodType { get; set; }

        public string PaymentMethod { get; set; }
        public string PaymentMethodNameLocale { get; set; }
        public string PaymentMethodUID { get; set; }

        public string DestinationAddress { get; set; }

        public string PickupAddress { get; set; }

        /// <summary>
        /// Pickup coordinates come from the "location" node, not from a key named after the pickup.
        /// </summary>
        public double PickupLat { get; set; }
        public double PickupLng { get; set; }

        public double DestinationLat { get; set; }
        public double DestinationLng { get; set; }

        /// <summary>
        /// Driver coordinates from the driver_location node. They stay 0 when that node is absent.
        /// </summary>
        public double DriverLocationLat { get; set; }

        public double DriverLocationLng { get; set; }

        /// <summary>
        /// Nullable, so an unset bearing stays distinct from a real bearing of 0 degrees.
        /// </summary>
        public float? DriverLocationBearing { get; set; }

        /// <summary>
        /// Set only when acceptedDatetime is non-empty and converts. Otherwise it is
        /// default(DateTime).
        /// </summary>
        public DateTime AcceptedDateTime { get; set; }

        /// <summary>
        /// Stays null unless the trustedcontact node has at least one child, so readers must handle
        /// null as well as a list.
        /// </summary>
        public List<TrustedContactModel> TrustedContacts { get; set; }

        /// <summary>
        /// Likewise null unless the rate node has children. Each child becomes one RateDriverModel.
        /// </summary>
        public List<RateDriverModel> DriverRateList { get; set; }

        public double CancelBalance { get; set; }

        /// <summary>
        /// Parsed as an int, so stored text such as "1.0" fails and leaves 0.
        /// </summary>
        public int BalancedCleared { get; set; }

        /// <summary>
        /// Distance and duration each come as a display string plus a separately parsed number.
        /// Either one can be present without the other.
        /// </summary>
        public string DistanceString { get; set; }
        public double DistanceValue { get; set; }

        public string DurationString { get; set; }
        public double DurationValue { get; set; }

        public double EstimateFare { get; set; }
        public double TripFare { get; set; }
        /// <summary>
        /// A count held as a double because it goes through the same TryParse path as the fares.
        /// </summary>
        public double TripTollsCount { get; set; }
        public double TripTollsFare { get; set; }
        public double TripRiderDiscount { get; set; }
        public double TripOutstandingBalance { get; set; }
        public double TripTaxFare { get; set; }
        public double TripTotalFare { get; set; }
        public double TripTaxValue { get; set; }
        /// <summary>
        /// True only when the stored text is "1". Any other value, including "True", leaves it
        /// false.
        /// </summary>
        public bool HasStop1 { get; set; }
        public bool HasStop2 { get; set; }

        public double Stop1LocationLat { get; set; }
        public double Stop1LocationLng { get; set; }
        public double Stop2LocationLat { get; set; }
        public double Stop2LocationLng { get; set; }
        public string Stop1Address { get; set; }
        public string Stop2Address { get; set; }
        public string Stop1Status { get; set; }
        /// <summary>
        /// Stop times stay null unless the matching key holds non-empty text that converts.
        /// </summary>
        public DateTime? Stop1ArrivalTime { get; set; }
        public DateTime? Stop1ResumeTrip { get; set; }
        public string Stop2Status { get; set; }
        public DateTime? Stop2ArrivalTime { get; set; }
        public DateTime? Stop2ResumeTrip { get; set; }

        /// <summary>
        /// Per-stop fare amounts. Each keeps 0 when its key is missing or its text does not parse.
        /// </summary>
        public double Stop1FareValue { get; set; }
        public double Stop1TotalFare { get; set; }
        public double Stop2FareValue { get; set; }
        public double Stop2TotalFare { get; set; }

        public string VehicleBrand { get; set; }
        public string VehicleModel { get; set; }
        public int VehicleYear { get; set; }
        public string VehicleColor { get; set; }

        /// <summary>
        /// Per-instance tags sent with each crash report: className is added by the constructors,
        /// and MethodName is added by the catch below. The ContainsKey checks keep Add from
        /// throwing on a duplicate key.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string> { };
        /// <summary>
        /// An empty model whose properties are set by the caller. It only tags errorProperties.
        /// </summary>
        public TripDetailModel()
        { 
            if (errorProperties != null && !errorProperties.ContainsKey("className"))
            {
                errorProperties.Add("className", "TripDetailModel");
            }
        }

        /// <summary>
        /// Each block below checks HasChild before reading. An absent key leaves the property
        /// untouched, but a present key with bad content can throw and skip every block after it.
        /// </summary>
        public TripDetailModel(DataSnapshot data)
        {
            // Shared scratch values reused by each parse. TryParse writes valueDouble even when it
            // fails, so only the success flag decides whether a property is assigned.
            double valueDouble = 0; int valueInt; bool successTry;
            string valueString = string.Empty;

            try
            {
                if (errorProperties != null && !errorProperties.ContainsKey("className"))
                {
                    errorProperties.Add("className", "TripDetailModel");
                }
                UID = data.Key;
                Status = Convert.ToString(data.Child("status").Value);
                if (data.HasChild("driver_name"))
                {
                    DriverFullName = Convert.ToString(data.Child("driver_name").Value);
                }
                if (data.HasChild("driver_phone"))
                {
                    DriverPhone = Convert.ToString(data.Child("driver_phone").Value);
                }if (data.HasChild("driver_profileUrl"))
                {
                    DriverProfileUrl = Convert.ToString(data.Child("driver_profileUrl").Value);
                }
                if (data.HasChild("driver_id"))
                {
                    DriverUID = Convert.ToString(data.Child("driver_id").Value);
                }
                if (data.HasChild("driver_carPlateNo"))
                {
                    DriverCarPlateNo = Convert.ToString(data.Child("driver_carPlateNo").Value);
                }
                if (data.HasChild("rider_id"))
                {
                    RiderUID = Convert.ToString(data.Child("rider_id").Value);
                }
                if (data.HasChild("rider_name"))
                {
                    RiderFullName = Convert.ToString(data.Child("rider_name").Value);
                }
                if (data.HasChild("rider_phone"))
                {
                    RiderPhone = Convert.ToString(data.Child("rider_phone").Value);
                }
                if (data.HasChild("rider_profileUrl"))
                {
                    RiderProfile = Convert.ToString(data.Child("rider_profileUrl").Value);
                }
                if (data.HasChild("paymentMethodType"))
                {
                    PaymentMethodType = Convert.ToString(data.Child("paymentMethodType").Value);
                }
                if (data.HasChild("paymentMethodUID"))
                {
                    PaymentMethodUID = Convert.ToString(data.Child("paymentMethodUID").Value);
                }
                if (data.HasChild("payment_method"))
                {
                    PaymentMethod = Convert.ToString(data.Child("payment_method").Value);
                }
                if (data.HasChild("destination_address"))
                {
                    DestinationAddress = Convert.ToString(data.Child("destination_address").Value);
                }
                if (data.HasChild("pickup_address"))
                {
                    PickupAddress = Convert.ToString(data.Child("pickup_address").Value);
                }
                // The node needs both a latitude and a longitude child. If one is missing, its
                // Value is null, ToString throws, and control jumps to the catch with the rest of
                // the trip unread.
                if (data.HasChild("destination") && data.Child("destination") != null)
                {
                    DestinationLat = double.Parse(data.Child("destination").Child("latitude").Value.ToString(), CultureInfo.InvariantCulture);
                    DestinationLng = double.Parse(data.Child("destination").Child("longitude").Value.ToString(), CultureInfo.InvariantCulture);
                }

                // The same all-or-nothing rule holds for the pickup location. Its values are
                // parsed with a decimal point, so "24.7" is 24.7 whatever the device's culture.
                if (data.HasChild("location") && data.Child("location") != null)
                {
                    PickupLat = double.Parse(data.Child("location").Child("latitude").Value.ToString(), CultureInfo.InvariantCulture);
                    PickupLng = double.Parse(data.Child("location").Child("longitude").Value.ToString(), CultureInfo.InvariantCulture);
                }

                if (data.HasChild("driver_location") && data.Child("driver_location") != null)
                {
                    DriverLocationLat = double.Parse(data.Child("driver_location").Child("latitude").Value.ToString(), CultureInfo.InvariantCulture);
                    DriverLocationLng = double.Parse(data.Child("driver_location").Child("longitude").Value.ToString(), CultureInfo.InvariantCulture);
                    // Bearing is optional inside driver_location. Without it,
                    // DriverLocationBearing stays null.
                    if (data.Child("driver_location").HasChild("bearing"))
                    {
                        DriverLocationBearing = float.Parse(data.Child("driver_location").Child("bearing").Value.ToString(), CultureInfo.InvariantCulture);
                    }
                }

                if (data.HasChild("distance"))
                {
                    DistanceString = Convert.ToString(data.Child("distance").Value);
                }

                if (data.HasChild("distance_value"))
                {
                    valueString = Convert.ToString(data.Child("distance_value").Value);
                    // Numbers are read with a decimal point, as stored, whatever the device's
                    // culture, so "12.5" is 12.5.
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    // On a failed parse, for example the text "n/a", DistanceValue keeps 0 rather
                    // than the discarded valueDouble.
                    if (successTry)
                    {
                        DistanceValue = valueDouble;
                    }
                }

                if (data.HasChild("duration"))
                {
                    DurationString = Convert.ToString(data.Child("duration").Value);
                }

                if (data.HasChild("duration_value"))
                {
                    valueString = Convert.ToString(data.Child("duration_value").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        DurationValue = valueDouble;
                    }
                }

                if (data.HasChild("estimate_fare"))
                {
                    valueString = Convert.ToString(data.Child("estimate_fare").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        EstimateFare = valueDouble;
                    }
                }

                // Each child of trustedcontact becomes one TrustedContactModel with its key as
                // TrustedContactUID. That constructor has no catch of its own, so a bad entry ends
                // this parse in the catch below.
                if (data.HasChild("trustedcontact") && data.Child("trustedcontact") != null && data.Child("trustedcontact").HasChildren)
                {
                    var children = data.Child("trustedcontact").Children.ToEnumerable();
                    TrustedContacts = new List<TrustedContactModel>();
                    foreach (var item in children)
                    {
                        TrustedContacts.Add(new TrustedContactModel(item));
                    }
                }

                // Each child under rate becomes one RateDriverModel, in snapshot order.
                if (data.HasChild("rate") && data.Child("rate") != null && data.Child("rate").HasChildren)
                {
                    var children = data.Child("rate").Children.ToEnumerable();
                    DriverRateList = new List<RateDriverModel>();
                    foreach (var item in children)
                    {
                        DriverRateList.Add(new RateDriverModel(item));
                    }
                }

                // Every fare field follows one pattern: read as text, parse invariantly, and
                // assign only on success. A stored "15.75" gives 15.75, and a value that will not
                // parse keeps 0.
                if (data.HasChild("fares"))
                {
                    valueString = Convert.ToString(data.Child("fares").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        TripFare = valueDouble;
                    }
                }

                if (data.HasChild("tollsFare"))
                {
                    valueString = Convert.ToString(data.Child("tollsFare").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        TripTollsFare = valueDouble;
                    }
                }

                if (data.HasChild("tollsCount"))
                {
                    valueString = Convert.ToString(data.Child("tollsCount").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        TripTollsCount = valueDouble;
                    }
                }

                if (data.HasChild("riderDiscount"))
                {
                    valueString = Convert.ToString(data.Child("riderDiscount").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        TripRiderDiscount = valueDouble;
                    }
                }

                if (data.HasChild("outstandingBalance"))
                {
                    valueString = Convert.ToString(data.Child("outstandingBalance").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        TripOutstandingBalance = valueDouble;
                    }
                }

                if (data.HasChild("totalFare"))
                {
                    valueString = Convert.ToString(data.Child("totalFare").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        TripTotalFare = valueDouble;
                    }
                }

                if (data.HasChild("taxFare"))
                {
                    valueString = Convert.ToString(data.Child("taxFare").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        TripTaxFare = valueDouble;
                    }
                }

                if (data.HasChild("taxValue"))
                {
                    valueString = Convert.ToString(data.Child("taxValue").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        TripTaxValue = valueDouble;
                    }
                }

                if (data.HasChild("cancelBalance"))
                {
                    valueString = Convert.ToString(data.Child("cancelBalance").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        CancelBalance = valueDouble;
                    }
                }

                if (data.HasChild("tripBalancedCleared"))
                {
                    valueString = Convert.ToString(data.Child("tripBalancedCleared").Value);
                    // int.TryParse here uses the current culture and integer style: "1" gives 1,
                    // while "1.5" fails and keeps 0.
                    successTry = int.TryParse(valueString, out valueInt);
                    if (successTry)
                    {
                        BalancedCleared = valueInt;
                    }
                }

                if (data.HasChild("vehicleBrand"))
                {
                    VehicleBrand = Convert.ToString(data.Child("vehicleBrand").Value);
                }
                if (data.HasChild("vehicleColor"))
                {
                    VehicleColor = Convert.ToString(data.Child("vehicleColor").Value);
                }
                if (data.HasChild("vehicleModel"))
                {
                    VehicleModel = Convert.ToString(data.Child("vehicleModel").Value);
                }if (data.HasChild("vehicleYear"))
                {
                    valueString = Convert.ToString(data.Child("vehicleYear").Value);
                    // The year is read as a whole number. A stored "2019.0" would fail and keep 0.
                    successTry = int.TryParse(valueString, out valueInt);
                    if (successTry)
                    {
                        VehicleYear = valueInt;
                    }
                }

                if (data.HasChild("hasStop1"))
                {
                    valueString = Convert.ToString(data.Child("hasStop1").Value);
                    // The comparison ignores case, but only the exact text "1" gives true. "0",
                    // "yes" and "True" all give false.
                    HasStop1 = string.Compare(valueString, "1", true) == 0;
                }

                if (data.HasChild("stop1Address"))
                {
                    Stop1Address = Convert.ToString(data.Child("stop1Address").Value);
                }

                // Both coordinates must exist under stop1Location, or the parse throws and stops
                // here.
                if (data.HasChild("stop1Location") && data.Child("stop1Location") != null)
                {
                    Stop1LocationLat = double.Parse(data.Child("stop1Location").Child("latitude").Value.ToString(), CultureInfo.InvariantCulture);
                    Stop1LocationLng = double.Parse(data.Child("stop1Location").Child("longitude").Value.ToString(), CultureInfo.InvariantCulture);
                }

                if (data.HasChild("hasStop2"))
                {
                    valueString = Convert.ToString(data.Child("hasStop2").Value);
                    // The same "1"-only rule applies to the second stop.
                    HasStop2 = string.Compare(valueString, "1", true) == 0;
                }

                if (data.HasChild("stop2Address"))
                {
                    Stop2Address = Convert.ToString(data.Child("stop2Address").Value);
                }

                // Both coordinates must exist under stop2Location, or the parse throws.
                if (data.HasChild("stop2Location") && data.Child("stop2Location") != null)
                {
                    Stop2LocationLat = double.Parse(data.Child("stop2Location").Child("latitude").Value.ToString(), CultureInfo.InvariantCulture);
                    Stop2LocationLng = double.Parse(data.Child("stop2Location").Child("longitude").Value.ToString(), CultureInfo.InvariantCulture);
                }

                if (data.HasChild("stop1Fare"))
                {
                    valueString = Convert.ToString(data.Child("stop1Fare").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        Stop1FareValue = valueDouble;
                    }
                }

                if (data.HasChild("stop1TotalFare"))
                {
                    valueString = Convert.ToString(data.Child("stop1TotalFare").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        Stop1TotalFare = valueDouble;
                    }
                }

                if (data.HasChild("stop2Fare"))
                {
                    valueString = Convert.ToString(data.Child("stop2Fare").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        Stop2FareValue = valueDouble;
                    }
                }

                if (data.HasChild("stop2TotalFare"))
                {
                    valueString = Convert.ToString(data.Child("stop2TotalFare").Value);
                    successTry = double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueDouble);
                    if (successTry)
                    {
                        Stop2TotalFare = valueDouble;
                    }
                }

                // created_at is read without a HasChild check, so a missing key passes an empty
                // string to UtilityHelper.ConvertToDateTime. CreatedOn changes only when that call
                // returns a value.
                DateTime? date = UtilityHelper.ConvertToDateTime(Convert.ToString(data.Child("created_at").Value));
                if (date != null && date.HasValue)
                {
                    CreatedOn = date.Value;
                }

                // The empty-text check keeps a blank acceptedDatetime from being converted at all.
                if (data.HasChild("acceptedDatetime") && !string.IsNullOrEmpty(Convert.ToString(data.Child("acceptedDatetime").Value)))
                {
                    date = UtilityHelper.ConvertToDateTime(Convert.ToString(data.Child("acceptedDatetime").Value));
                    if (date != null && date.HasValue)
                    {
                        AcceptedDateTime = date.Value;
                    }
                }

                if (data.HasChild("stop1Status"))
                {
                    Stop1Status = Convert.ToString(data.Child("stop1Status").Value);
                }

                if (data.HasChild("stop2Status"))
                {
                    Stop2Status = Convert.ToString(data.Child("stop2Status").Value);
                }

                // Arrival and resume times for each stop follow one pattern: the key must exist
                // with non-empty text, and the property is set only when the conversion yields a
                // value.
                if (data.HasChild("stop1ArrivalTime") && !string.IsNullOrEmpty(Convert.ToString(data.Child("stop1ArrivalTime").Value)))
                {
                    date = UtilityHelper.ConvertToDateTime(Convert.ToString(data.Child("stop1ArrivalTime").Value));
                    if (date != null && date.HasValue)
                    {
                        Stop1ArrivalTime = date.Value;
                    }
                }

                if (data.HasChild("stop1ResumeTrip") && !string.IsNullOrEmpty(Convert.ToString(data.Child("stop1ResumeTrip").Value)))
                {
                    date = UtilityHelper.ConvertToDateTime(Convert.ToString(data.Child("stop1ResumeTrip").Value));
                    if (date != null && date.HasValue)
                    {
                        Stop1ResumeTrip = date.Value;
                    }
                }

                if (data.HasChild("stop2ArrivalTime") && !string.IsNullOrEmpty(Convert.ToString(data.Child("stop2ArrivalTime").Value)))
                {
                    date = UtilityHelper.ConvertToDateTime(Convert.ToString(data.Child("stop2ArrivalTime").Value));
                    if (date != null && date.HasValue)
                    {
                        Stop2ArrivalTime = date.Value;
                    }
                }

                if (data.HasChild("stop2ResumeTrip") && !string.IsNullOrEmpty(Convert.ToString(data.Child("stop2ResumeTrip").Value)))
                {
                    date = UtilityHelper.ConvertToDateTime(Convert.ToString(data.Child("stop2ResumeTrip").Value));
                    if (date != null && date.HasValue)
                    {
                        Stop2ResumeTrip = date.Value;
                    }
                }


            }
            catch (Exception ex)
            {
                // The tag is added once per instance. The exception is not rethrown, so the caller
                // receives a model filled only up to the failing step.
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "TripDetailModel(DataSnapshot)");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Builds a new RideDetails by copying properties across. UID becomes RideId and RiderUID
        /// becomes RiderId. Lists, driver details and timestamps other than the stop times are not
        /// carried over.
        /// </summary>
        public RideDetails ToRideDetails()
        {
            RideDetails ride = new RideDetails();
            ride.RideId = this.UID;
            ride.RiderName = this.RiderFullName;
            ride.RiderPhone = this.RiderPhone;
            ride.RiderProfile = this.RiderProfile;
            ride.PickupAddress = this.PickupAddress;
            ride.DestinationAddress = this.DestinationAddress;
            ride.DestinationLat = this.DestinationLat;
            ride.DestinationLng = this.DestinationLng;
            ride.PickupLat = this.PickupLat;
            ride.PickupLng = this.PickupLng;
            ride.DriverLocationLat = this.DriverLocationLat;
            ride.DriverLocationLng = this.DriverLocationLng;
            ride.CancelBalance = this.CancelBalance;
            ride.RiderId = this.RiderUID;
            ride.BalancedCleared = this.BalancedCleared;
            ride.DistanceString = this.DistanceString;
            ride.DistanceValue = this.DistanceValue;
            ride.DurationString = this.DurationString;
            ride.DurationValue = this.DurationValue;
            ride.EstimateFare = this.EstimateFare;
            ride.TripFare = this.TripFare;
            ride.TripTollsCount = this.TripTollsCount;
            ride.TripTollsFare = this.TripTollsFare;
            ride.TripRiderDiscount = this.TripRiderDiscount;
            ride.TripOutstandingBalance = this.TripOutstandingBalance;
            ride.TripTotalFare = this.TripTotalFare;
            ride.TripTaxFare = this.TripTaxFare;
            ride.TripTaxValue = this.TripTaxValue;
            ride.Status = this.Status;
            ride.HasStop1 = this.HasStop1;
            ride.Stop1LocationLat = this.Stop1LocationLat;
            ride.Stop1LocationLng = this.Stop1LocationLng;
            ride.Stop1Address = this.Stop1Address;
            ride.HasStop2 = this.HasStop2;
            ride.Stop2LocationLat = this.Stop2LocationLat;
            ride.Stop2LocationLng = this.Stop2LocationLng;
            ride.Stop2Address = this.Stop2Address;
            ride.Stop1FareValue = this.Stop1FareValue;
            ride.Stop2FareValue = this.Stop2FareValue;
            ride.Stop1TotalFare = this.Stop1TotalFare;
            ride.Stop2TotalFare = this.Stop2TotalFare;

            ride.VehicleBrand = this.VehicleBrand;
            ride.VehicleModel = this.VehicleModel;
            ride.VehicleModel = this.VehicleModel;
            ride.VehicleColor = this.VehicleColor;
            ride.Stop1Status = this.Stop1Status;
            ride.Stop1ArrivalTime = this.Stop1ArrivalTime;
            ride.Stop1ResumeTrip = this.Stop1ResumeTrip;
            ride.Stop2Status = this.Stop2Status;
            ride.Stop2ArrivalTime = this.Stop2ArrivalTime;
            ride.Stop2ResumeTrip = this.Stop2ResumeTrip;
            return ride;
        }

        /// <summary>
        /// Packs the trip and its rider and driver identities for sharing, with CreatedOn becoming
        /// TripDate.
        /// </summary>
        public ShareTripModel ToShareTrip()
        {
            ShareTripModel details = new ShareTripModel();
            details.TripUID = this.UID;
            details.RiderUID = this.RiderUID;
            details.RiderFullName = this.RiderFullName;
            details.RiderPhone = this.RiderPhone;
            details.PickupAddress = this.PickupAddress;
            details.DestinationAddress = this.DestinationAddress;
            details.DriverUID = this.DriverUID;
            details.DriverPhone = this.DriverPhone;
            details.DriverFullName = this.DriverFullName;
            details.DriverPhone = this.DriverPhone;
            details.TripDate = this.CreatedOn;
            return details;
        }
    }

    /// <summary>
    /// Fare, distance, duration and per-stop fare values under the same names as in
    /// TripDetailModel. Nothing shown here fills it, so callers set each property themselves.
    /// </summary>
    public class TripFareDetail
    {
        public double TripFare { get; set; }
        public double TripTollsCount { get; set; }
        public double TripTollsFare { get; set; }
        public double TripRiderDiscount { get; set; }
        public double TripOutstandingBalance { get; set; }
        public double TripTaxFare { get; set; }
        public double TripTotalFare { get; set; }
        public double TripTaxValue { get; set; }

        public string DistanceString { get; set; }
        public double DistanceValue { get; set; }

        public string DurationString { get; set; }
        public double DurationValue { get; set; }

        public bool HasStop1 { get; set; }

        public double Stop1FareValue { get; set; }
        public double Stop1TotalFare { get; set; }

        public bool HasStop2 { get; set; }

        public double Stop2FareValue { get; set; }
        public double Stop2TotalFare { get; set; }

        /// <summary>
        /// All numbers start at 0 and both stop flags at false.
        /// </summary>
        public TripFareDetail()
        { }

    }
}
