/*
 * Watches one ride-request node. Create attaches this object as a value listener, and
 * RemoveEventListener detaches it. Each change is read into a TripDetailModel and raises
 * TripUpdated with its status and fare. DestinationUpdated fires only when the destination differs
 * from the one seen on the previous change, so the first snapshot never raises it. An exception
 * thrown while handling a change is tracked and swallowed.
 */
using System;
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Firebase.Database;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.EventListeners
{
    /// <summary>
    /// Listens to the active ride request and raises its status and fare on every change, and its
    /// destination when the rider changes it.
    /// </summary>
    public class TripUpdatesEventListener : Java.Lang.Object, IValueEventListener
    {
        private DatabaseReference tripRef;
        /// <summary>
        /// The destination as "lat,lng address" from the last change; null until the first
        /// non-empty snapshot.
        /// </summary>
        private string lastDestination;

        public event EventHandler<TripUpdatesEventArgs> TripUpdated;
        public event EventHandler<TripUpdateDestinationEventArgs> DestinationUpdated;

        public void OnCancelled(DatabaseError error)
        {
        }

        public void OnDataChange(DataSnapshot snapshot)
        {
            try
            {
                // A missing node has a null value; it raises nothing and leaves lastDestination as
                // it was.
                if (snapshot.Value == null)
                {
                    return;
                }

                var trip = new TripDetailModel(snapshot);
                // One joined string catches a change to either coordinate or to the address;
                // "30.05,31.23 A" against "30.05,31.23 B" counts as an update.
                string destination = trip.DestinationLat + "," + trip.DestinationLng + " " + trip.DestinationAddress;
                if (lastDestination != null && destination != lastDestination)
                {
                    DestinationUpdated?.Invoke(this, new TripUpdateDestinationEventArgs
                    {
                        DestinationLat = trip.DestinationLat,
                        DestinationLng = trip.DestinationLng,
                        DestinationAddress = trip.DestinationAddress,
                        Status = trip.Status
                    });
                }
                // Stored after the comparison, so the next change is compared with this one.
                lastDestination = destination;
                TripUpdated?.Invoke(this, new TripUpdatesEventArgs { Status = trip.Status, Fares = trip.TripFare });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Attach only after subscribing to the events, or the first changes are raised to nobody.
        /// </summary>
        public void Create(string tripId)
        {
            tripRef = AppDataHelper.GetDatabase().GetReference("zenvira/rideRequest/" + tripId);
            tripRef.AddValueEventListener(this);
        }

        public void RemoveEventListener()
        {
            // The null check lets this run before Create or twice in a row.
            tripRef?.RemoveEventListener(this);
            tripRef = null;
        }
    }
}
