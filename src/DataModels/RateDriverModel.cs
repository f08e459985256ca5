/*
 * Reads one rider's rating from a snapshot child and leaves each text field null when its child is
 * missing. RatingValue stays 0 unless "ratingValue" parses as an invariant-culture float. The
 * timestamp comes from "created_at" through UtilityHelper.ConvertToDateTime, and is
 * DateTime.MinValue when that gives null.
 */
using System;
using System.Globalization;
using ExpressDriver.Helpers;
using Firebase.Database;

namespace ExpressDriver.DataModels
{
    /// <summary>
    /// A rider's rating of the driver: one child under "rate" of a trip or a driver record.
    /// </summary>
    public class RateDriverModel
    {
        public string RiderName { get; set; }
        public string RiderProfile { get; set; }
        public float RatingValue { get; set; }
        public string RateDetail { get; set; }
        public DateTime Timestamp { get; set; }

        public RateDriverModel()
        { }

        public RateDriverModel(DataSnapshot data)
        {
            float rating;
            RiderName = data.HasChild("riderName") ? Convert.ToString(data.Child("riderName").Value) : null;
            RiderProfile = data.HasChild("riderProfile") ? Convert.ToString(data.Child("riderProfile").Value) : null;
            // The review is stored under "riderReview" but kept here as RateDetail.
            RateDetail = data.HasChild("riderReview") ? Convert.ToString(data.Child("riderReview").Value) : null;
            // A value such as "4,5" fails under the invariant culture, and the rating stays 0.
            if (data.HasChild("ratingValue") && float.TryParse(Convert.ToString(data.Child("ratingValue").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out rating))
            {
                RatingValue = rating;
            }
            Timestamp = UtilityHelper.ConvertToDateTime(data.HasChild("created_at") ? Convert.ToString(data.Child("created_at").Value) : null) ?? DateTime.MinValue;
        }
    }
}
