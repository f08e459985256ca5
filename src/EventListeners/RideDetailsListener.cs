/*
 * Loads one ride request from the Firebase Realtime Database and reports whether it exists. Create
 * points at the ride's node under zenvira/rideRequest and asks for a single read, so OnDataChange
 * runs once; a present node is converted through TripDetailModel into RideDetails and sent with
 * RideDetailsFound, while an absent one raises RideDetailsNotFound. TripRejected reuses the
 * reference saved by Create to set the ride's status.
 */
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Firebase.Database;
using Microsoft.AppCenter.Crashes;
using System;


namespace ExpressDriver.EventListeners
{
    public class RideDetailsListener : Java.Lang.Object, IValueEventListener
    {
        public class RideDetailsEventArgs : EventArgs
        {
            public RideDetails RideDetails { get; set; }
        }

        public event EventHandler<RideDetailsEventArgs> RideDetailsFound;
        public event EventHandler RideDetailsNotFound;
        FirebaseDatabase database;
        DatabaseReference rideDetailsRef;

        public void OnCancelled(DatabaseError error)
        {
        }

        public void OnDataChange(DataSnapshot snapshot)
        {
            try
            {
                // An id with no node gives a null Value.
                if (snapshot.Value != null)
                {
                    TripDetailModel tripDetail = new TripDetailModel(snapshot);
                    RideDetails details = tripDetail.ToRideDetails();
                    RideDetailsFound?.Invoke(this, new RideDetailsEventArgs() { RideDetails = details });
                }
                else
                {
                    RideDetailsNotFound?.Invoke(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                // If building the model throws, the error is tracked and neither event is raised,
                // so a caller waiting on one of them hears nothing.
                Crashes.TrackError(ex);
            }

        }

        public void Create(string ride_id)
        {
            try
            {
                database = AppDataHelper.GetDatabase();
                rideDetailsRef = database.GetReference($"zenvira/rideRequest/{ride_id}");
                rideDetailsRef.AddListenerForSingleValueEvent(this);

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void TripRejected(string driverId)
        {
            try
            {
                // Before Create has run the reference is null and nothing is written.
                if (rideDetailsRef != null)
                {
                    rideDetailsRef.Child("status").SetValue("rejected");
                }


            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

    }
}
