/*
 * Writes one rating of a rider as a new record under that rider's rate list in the Firebase
 * Realtime Database. The constructor keeps the RateRiderModel, and CreateNewRiderRate pushes a
 * child with a generated key, copies that key back into the model's RateID and stores the model's
 * fields as a map. OnCancelled and OnDataChange store the error or snapshot in properties before
 * raising their events, so handlers read them from the sender.
 */
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Firebase.Database;
using Java.Util;
using Microsoft.AppCenter.Crashes;
using System;
using System.Globalization;

namespace ExpressDriver.EventListeners
{
    public class RateRiderEventListener : Java.Lang.Object, IValueEventListener
    {

        public event EventHandler Cancelled;
        public event EventHandler DataChange;
        public DatabaseError Error { get; private set; }
        public DataSnapshot Snapshot { get; private set; }


        FirebaseDatabase database;
        DatabaseReference riderRateRef;
        RateRiderModel rateRiderModel;
        public void OnCancelled(DatabaseError error)
        {
            Error = error;
            Cancelled?.Invoke(this, new EventArgs());
        }

        public void OnDataChange(DataSnapshot snapshot)
        {
            Snapshot = snapshot;

            if (DataChange != null)
            {
                DataChange?.Invoke(this, new EventArgs());
            }
        }


        /// <summary>
        /// Once riderRateRef is cleared, calling this again does nothing.
        /// </summary>
        public void RemoveEventListener()
        {
            if (riderRateRef != null)
            {
                riderRateRef.RemoveEventListener(this);
                riderRateRef = null;
                database = null;
            }

        }

        public RateRiderEventListener(RateRiderModel rateRider)
        {
            this.rateRiderModel = rateRider;
        }
        public void CreateNewRiderRate()
        {
            try
            {
                // RemoveEventListener clears the handle, so the next call fetches it again.
                if (database == null)
                {
                    database = AppDataHelper.GetDatabase();
                }

                // Push creates a new child key on each call, so calling twice adds two ratings
                // rather than replacing one.
                riderRateRef = database.GetReference($"mego/users/{rateRiderModel.RiderID}/rate").Push();
                rateRiderModel.RateID = riderRateRef.Key;
                HashMap inputValues = new HashMap();
                // The invariant culture keeps the point as decimal separator, e.g. 4.5 is stored
                // as "4.5" even where the device culture writes "4,5".
                inputValues.Put("ratingValue", Convert.ToString(rateRiderModel.RatingValue, CultureInfo.InvariantCulture));
                inputValues.Put("rideID", rateRiderModel.RiderID);
                inputValues.Put("riderName", rateRiderModel.RiderName);
                inputValues.Put("riderProfile", rateRiderModel.RiderProfile);
                inputValues.Put("driverId", rateRiderModel.DriverID);
                inputValues.Put("driverName", rateRiderModel.DriverName);
                inputValues.Put("driverReview", rateRiderModel.RateDetail);
                // HH gives a 24-hour clock, e.g. half past two in the afternoon becomes 14:30:00.
                inputValues.Put("created_at", rateRiderModel.Timestamp.ToString("yyyy-MM-dd HH:mm:ss"));

                riderRateRef.SetValue(inputValues);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

            }
        }


    }
}
