/*
 * Reads a rider's record under mego/users from the Firebase Realtime Database and hands it to
 * subscribers as a RiderModel, and can reset that rider's cancel balance. Create asks for a single
 * read, so OnDataChange runs once and raises DataChange with the model when the node has children.
 * Create and ResetCancelBalance both overwrite the shared database and riderRef fields, and
 * RemoveEventListener detaches from whichever reference was set last and then clears both.
 */
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Firebase.Database;
using Microsoft.AppCenter.Crashes;
using System;
using System.Globalization;

namespace ExpressDriver.EventListeners
{
    public class RiderInfoEventArgs : EventArgs
    {
        public RiderModel Rider { get; set; }
    }

    public class RiderEventListener : Java.Lang.Object, IValueEventListener
    {

        public event EventHandler Cancelled;
        public event EventHandler<RiderInfoEventArgs> DataChange;
        public DatabaseError Error { get; private set; }
        public DataSnapshot Snapshot { get; private set; }


        FirebaseDatabase database;
        DatabaseReference riderRef;
        string rideId;
        public void OnCancelled(DatabaseError error)
        {
            Error = error;
            Cancelled?.Invoke(this, new EventArgs());
        }

        public void OnDataChange(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
            double cancelBalance = 0;
            // A missing or leaf node has no children, so no model is built and neither event is
            // raised.
            if (Snapshot != null && Snapshot.HasChildren)
            {
                var model = new RiderModel();
                model.UID = snapshot.Key;
                // Absent fullname or email become empty strings, while phone is set only when
                // present and otherwise keeps the model's default.
                model.FullName = snapshot.Child("fullname").Value != null ? snapshot.Child("fullname").Value.ToString() : "";
                model.Email = snapshot.Child("email").Value != null ? snapshot.Child("email").Value.ToString():"";
                if (snapshot.Child("phone").Value != null)
                {
                    model.Phone= snapshot.Child("phone").Value.ToString();
                }
                // The balance may be stored as text, as ResetCancelBalance writes it, so it is
                // parsed from its string form with a decimal point. If parsing fails,
                // CancelBalance is set to 0.
                if (snapshot.HasChild("cancelBalance") && !string.IsNullOrEmpty(Convert.ToString(snapshot.Child("cancelBalance").Value)))
                {
                    // For example, a stored "12.5" becomes 12.5 whatever the device culture.
                    double.TryParse(Convert.ToString(snapshot.Child("cancelBalance").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out cancelBalance);
                    model.CancelBalance = cancelBalance;
                }
     
                if (DataChange != null)
                {
                    DataChange?.Invoke(this, new RiderInfoEventArgs() { Rider = model });
                }
            }
        }


        public void RemoveEventListener()
        {
            if (riderRef != null)
            {
                riderRef.RemoveEventListener(this);
                riderRef = null;
                database = null;
            }

        }
       

        public void ResetCancelBalance(string userId)
        {
            
            // Unlike Create, this has no try block, so a failure here reaches the caller.
            database = AppDataHelper.GetDatabase();
            riderRef = database.GetReference($"mego/users/{userId}");
            // Zero is written as the string "0", the text form that OnDataChange parses back.
            riderRef.Child("cancelBalance").SetValue(Convert.ToString(0));
        }

        public void Create(string userId)
        {
            try
            {
                database = AppDataHelper.GetDatabase();
                riderRef = database.GetReference($"mego/users/{userId}");
                riderRef.AddListenerForSingleValueEvent(this);

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
