/*
 * Builds a driver's profile from a Realtime Database snapshot by reading each field as text first
 * and then converting it with three private readers. Text gives null for a missing child. Number
 * gives 0 when the text is missing or is not an invariant-culture number. Date gives null unless
 * the text matches AppConstant.DATE_FORMAT exactly. Dates that cannot be null fall back to
 * DateTime.MinValue, so callers test for that value instead of null. The parameterless constructor
 * leaves every property at its default, for code that fills the model by hand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ExpressDriver.Helpers;
using Firebase.Database;

namespace ExpressDriver.DataModels
{
    /// <summary>
    /// A driver's record under zenvira/drivers/{uid}; the snapshot constructor reads the fields
    /// DriverDetailEventListener writes there.
    /// </summary>
    public class DriverModel
    {
        public string UID { get; set; }
        public string FullName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string DriverCode { get; set; }
        public string ReferralDriverCode { get; set; }
        public string ReferralDriverID { get; set; }
        /// <summary>
        /// DateTime.MinValue when the snapshot has no readable created_at, so compare against that
        /// rather than null.
        /// </summary>
        public DateTime CreatedOn { get; set; }
        public string CarPlatNo { get; set; }
        public bool Status { get; set; }
        /// <summary>
        /// The snapshot constructor never assigns this, so a model read from the database keeps
        /// false here.
        /// </summary>
        public bool PreviusStatus { get; set; }
        public string ProfileUrl { get; set; }
        public string CarUrl { get; set; }
        public string DriverIDCardFrontUrl { get; set; }
        public string DriverIDCardBackUrl { get; set; }
        public string DriverLicenseCardFrontUrl { get; set; }
        public string DriverLicenseCardBackUrl { get; set; }
        public string CarLicenseCardFrontUrl { get; set; }
        public string CarLicenseCardBackUrl { get; set; }
        public string CarTechnicalValidityUrl { get; set; }
        public string DriverDrugDetectionUrl { get; set; }
        public string SigninMethod { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string Address { get; set; }
        public string State { get; set; }
        public string VehicleBrand { get; set; }
        public string VehicleModel { get; set; }
        public int VehicleYear { get; set; }
        public string VehicleColor { get; set; }
        public string NationalId { get; set; }
        public string FCMToken { get; set; }
        /// <summary>
        /// Both expiry dates are DateTime.MinValue when missing or not in AppConstant.DATE_FORMAT.
        /// </summary>
        public DateTime CarLicenseCardExpireDate { get; set; }
        public DateTime DriverLicenseCardExpireDate { get; set; }
        public int CancelledTripcount { get; set; }
        public float TotalRating { get; set; }
        public float NumRatings { get; set; }
        public double CashReferralBalance { get; set; }
        /// <summary>
        /// Null rather than an empty list when the record has no "rate" child.
        /// </summary>
        public List<RateDriverModel> DriverRateList { get; set; }

        public DriverModel()
        { }

        public DriverModel(DataSnapshot data)
        {
            // The uid is the snapshot's key, which is the node name, not a stored child.
            UID = data.Key;
            FullName = Text(data, "fullname");
            Phone = Text(data, "phone");
            Email = Text(data, "email");
            DriverCode = Text(data, "driverCode");
            ReferralDriverCode = Text(data, "referralDriverCode");
            ReferralDriverID = Text(data, "referralDriverID");
            // created_at goes through UtilityHelper.ConvertToDateTime rather than Date, so it
            // accepts whatever that helper accepts; a null result becomes DateTime.MinValue.
            CreatedOn = UtilityHelper.ConvertToDateTime(Text(data, "created_at")) ?? DateTime.MinValue;
            CarPlatNo = Text(data, "carPlateNo");
            // Only the text "1" gives true, ignoring case; "0", other text or a missing child
            // (null text) all give false.
            Status = string.Compare(Text(data, "status"), "1", true) == 0;
            ProfileUrl = Text(data, "profileUrl");
            CarUrl = Text(data, "carUrl");
            DriverIDCardFrontUrl = Text(data, "driverIDCardFrontUrl");
            DriverIDCardBackUrl = Text(data, "driverIDCardBackUrl");
            DriverLicenseCardFrontUrl = Text(data, "driverLicenseCardFrontUrl");
            DriverLicenseCardBackUrl = Text(data, "driverLicenseCardBackUrl");
            CarLicenseCardFrontUrl = Text(data, "carLicenseCardFrontUrl");
            CarLicenseCardBackUrl = Text(data, "carLicenseCardBackUrl");
            CarTechnicalValidityUrl = Text(data, "carTechnicalValidityUrl");
            DriverDrugDetectionUrl = Text(data, "driverDrugDetectionUrl");
            SigninMethod = Text(data, "signinMethod");
            BirthDate = Date(data, "birthDate");
            Country = Text(data, "country");
            CountryCode = Text(data, "countryCode");
            Address = Text(data, "address");
            State = Text(data, "state");
            VehicleBrand = Text(data, "vehicleBrand");
            VehicleModel = Text(data, "vehicleModel");
            // The cast truncates: "2019.7" gives 2019, and a missing or unparsable value gives 0.
            VehicleYear = (int)Number(data, "vehicleYear");
            VehicleColor = Text(data, "vehicleColor");
            NationalId = Text(data, "nationalId");
            FCMToken = Text(data, "fcmToken");
            CarLicenseCardExpireDate = Date(data, "carLicenseCardExpireDate") ?? DateTime.MinValue;
            DriverLicenseCardExpireDate = Date(data, "driverLicenseCardExpireDate") ?? DateTime.MinValue;
            CancelledTripcount = (int)Number(data, "cancelledTripCount");
            // The float casts keep only about seven significant digits of the parsed double.
            TotalRating = (float)Number(data, "totalRating");
            NumRatings = (float)Number(data, "numRatings");
            CashReferralBalance = Number(data, "cashReferralBalance");
            if (data.HasChild("rate"))
            {
                DriverRateList = new List<RateDriverModel>();
                // Each child of "rate" becomes one RateDriverModel, in the order the snapshot
                // lists them.
                foreach (var item in data.Child("rate").Children.ToEnumerable())
                {
                    DriverRateList.Add(new RateDriverModel(item));
                }
            }
        }

        /// <summary>
        /// The HasChild check comes first, so a missing key yields null instead of converting an
        /// absent child.
        /// </summary>
        private static string Text(DataSnapshot data, string key) =>
            data.HasChild(key) ? Convert.ToString(data.Child(key).Value) : null;

        private static double Number(DataSnapshot data, string key)
        {
            double value;
            // "4.5" gives 4.5, but "4,5" fails under the invariant culture and gives 0, as does a
            // missing key, because parsing null text fails.
            return double.TryParse(Text(data, key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static DateTime? Date(DataSnapshot data, string key)
        {
            DateTime value;
            // Exact parsing means a date in any other layout, or a missing key, gives null and not
            // an exception.
            return DateTime.TryParseExact(Text(data, key), AppConstant.DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out value) ? value : (DateTime?)null;
        }
    }
}
