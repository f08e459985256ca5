/*
 * Keeps the locally stored driver profile in step with the driver's node in the Firebase Realtime
 * Database. Create looks up the signed-in user's id, builds the path under zenvira/drivers and
 * registers this object as a persistent value listener, so OnDataChange runs with the current data
 * and again after each change. Each non-empty snapshot becomes a DriverModel handed to
 * AppDataHelper.SaveDriverInfoLocal.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Firebase.Database;
using System;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.EventListeners
{
    public class ProfileEventListener : Java.Lang.Object, IValueEventListener
    {
        ISharedPreferences preferences = Application.Context.GetSharedPreferences("userinfo", FileCreationMode.Private);
        ISharedPreferencesEditor editor;
        DatabaseReference driverRef;
        public void OnCancelled(DatabaseError error)
        {
        }

        public void OnDataChange(DataSnapshot snapshot)
        {
            try
            {
                // A missing node arrives with a null Value and is skipped, so the local copy stays
                // as it was.
                if (snapshot.Value != null)
                {
                    DriverModel driver = new DriverModel(snapshot);
                    AppDataHelper.SaveDriverInfoLocal(driver);
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }



        public void Create()
        {
            try
            {
                if (preferences != null)
                {

                    editor = preferences.Edit();

                }
                var databse = AppDataHelper.GetDatabase();
                // If no user is signed in, the exception is caught below and no listener is
                // attached.
                string driverId = AppDataHelper.GetCurrentUser().Uid;

                driverRef = databse.GetReference("zenvira/drivers/" + driverId);
                driverRef.AddValueEventListener(this);

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void RemoveEventListener()
        {
            if (driverRef != null)
            {
                driverRef.RemoveEventListener(this);
                // Clearing the reference makes a second call a no-op.
                driverRef = null;
            }
        }
    }
}
