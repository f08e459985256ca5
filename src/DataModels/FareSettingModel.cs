/*
 * Holds fare settings as settable properties with no logic of their own; every value is filled
 * from outside. Ranges 1 to 3 each have a From, a To and a Fare, while range 4 has only a From and
 * a Fare.
 */
using System;

namespace ExpressDriver.DataModels
{
    /// <summary>
    /// Fare settings as SettingDetailEventListener reads, caches and writes them.
    /// </summary>
    public class FareSettingModel
    {
        public string UID { get; set; }
        public DateTime CreatedOn { get; set; }
        public double BasicFare { get; set; }
        public double TollFare { get; set; }
        public double TaxFare { get; set; }
        public double TimeFare { get; set; }
        public double ShortDistanceStartAt { get; set; }
        public double ShortDistanceFare { get; set; }
        public double RegularFare { get; set; }
        public bool TimeFareEnabled { get; set; }
        public bool ShortDistanceFareEnabled { get; set; }
        public bool FareRangesEnabled { get; set; }
        public double Range1From { get; set; }
        public double Range1To { get; set; }
        public double Range1Fare { get; set; }
        public double Range2From { get; set; }
        public double Range2To { get; set; }
        public double Range2Fare { get; set; }
        public double Range3From { get; set; }
        public double Range3To { get; set; }
        public double Range3Fare { get; set; }
        /// <summary>
        /// Range 4 has no To property, unlike the three ranges above it.
        /// </summary>
        public double Range4From { get; set; }
        public double Range4Fare { get; set; }
        public double CancelFee { get; set; }
        public double CancelRiderTimeStartAt { get; set; }
        public double StopFare { get; set; }
        public double ReferralDriverCommFare { get; set; }
        public double ReferralRiderCommFare { get; set; }
    }
}
