/*
 * Wraps Firebase access to the ride request records under one database node. Create(bool) listens
 * to the whole node, and the date and driver variants run one-shot queries. Each result arrives
 * through OnDataChange, which stores the snapshot and raises DataChange so the caller can read
 * Snapshot. Create(string) only points tripRef at a single trip, so that Update can write its
 * status and fare; it registers no listener.
 */
using System;

using Android.App;

using Android.Content.PM;
using Android.Gms.Maps.Model;
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Firebase.Database;
using Java.Lang;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.EventListeners
{
    public class TripDetailEventListener : Java.Lang.Object, IValueEventListener
    {
        private FirebaseDatabase database;
        /// <summary>
        /// Points at either the whole rideRequest node or a single trip, depending on which Create
        /// ran last; Update and RemoveEventListener both act on it.
        /// </summary>
        private DatabaseReference tripRef;
        Query tripListQueryRef;
        public event EventHandler Cancelled;
        public event EventHandler DataChange;
        public DatabaseError Error { get; private set; }
        public DataSnapshot Snapshot { get; private set; }
        public void OnCancelled(DatabaseError error)
        {
            Error = error;
            Cancelled?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// For queries the snapshot is the parent node, whose children are the matching trips.
        /// After Create(false) this runs again on every change.
        /// </summary>
        public void OnDataChange(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
            DataChange?.Invoke(this, new EventArgs());
        }
        public void Create(bool listenerForSingleValue = false)
        {
            try
            {
                database = AppDataHelper.GetDatabase();
                tripRef = database.GetReference("zenvira/rideRequest");
                if (listenerForSingleValue)
                {
                    tripRef.AddListenerForSingleValueEvent(this);
                }
                else
                {
                    tripRef.AddValueEventListener(this);
                }
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Only works after Create(tripId) has pointed tripRef at a single trip; after the
        /// parameterless Create it would write status and fares on the rideRequest root.
        /// </summary>
        public void Update(TripDetailModel model)
        {
            try
            {
                if (tripRef != null && model != null)
                {
                    tripRef.Child("status").SetValue(model.Status);
                    tripRef.Child("fares").SetValue(model.TripFare);
                }
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        public void Create(string tripId)
        {
            try
            {
                database = AppDataHelper.GetDatabase();
                tripRef = database.GetReference("zenvira/rideRequest" + @"/" + tripId);
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// A string range on created_at works because the pattern lists zero-padded fields from
        /// year down to second, so text order matches time order; both bounds are inclusive. This
        /// overload has no try, so exceptions reach the caller.
        /// </summary>
        public void Create(DateTime start, DateTime end)
        {
            database = AppDataHelper.GetDatabase();
            tripListQueryRef = database.GetReference("zenvira/rideRequest").OrderByChild("created_at").StartAt(start.ToString("yyyy-MM-dd HH:mm:ss")).EndAt(end.ToString("yyyy-MM-dd HH:mm:ss"));
            tripListQueryRef.AddListenerForSingleValueEvent(this);
        }
        public void CreateQueryAllTripByDriverId(string driverId)
        {
            database = AppDataHelper.GetDatabase();
            tripListQueryRef = database.GetReference("zenvira/rideRequest").OrderByChild("driver_id").EqualTo(driverId);
            tripListQueryRef.AddListenerForSingleValueEvent(this);
        }
        public void CreateQueryTodayTripByDriverId(string driverId)
        {
            database = AppDataHelper.GetDatabase();
            tripListQueryRef = database.GetReference("zenvira/rideRequest").OrderByChild("driver_id").EqualTo(driverId);
            tripListQueryRef.AddListenerForSingleValueEvent(this);
        }
        public void CreateQueryByDriverId(string driverId)
        {
            database = AppDataHelper.GetDatabase();
            // All matches share the same driver_id, so Firebase orders them by key, and
            // LimitToLast(100) keeps the 100 trips with the highest keys.
            tripListQueryRef = database.GetReference("zenvira/rideRequest").OrderByChild("driver_id").EqualTo(driverId).LimitToLast(100);
            tripListQueryRef.AddListenerForSingleValueEvent(this);
        }

        /// <summary>
        /// Query listeners set through tripListQueryRef are never removed here; only tripRef is
        /// cleared.
        /// </summary>
        public void RemoveEventListener()
        {
            if (tripRef != null)
            {
                tripRef.RemoveEventListener(this);
                tripRef = null;
                database = null;
            }
        }

    }
}
