/*
 * Writes driver profile data and status flags into the private "userinfo" shared preferences so
 * they persist across app launches. Each method takes a new editor from the single preferences
 * instance opened when the class loads. Booleans are stored as the strings "1" or "0", and each
 * write ends with Apply, which updates memory at once and writes the file in the background.
 */
using Android.App;
using Android.Content;
using ExpressDriver.DataModels;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.Helpers
{
    public static class PrfilePreference
    {
        /// <summary>
        /// This is opened once, when the class is first used, so Application.Context must already
        /// be available by then.
        /// </summary>
        private static readonly ISharedPreferences preferences = Application.Context.GetSharedPreferences("userinfo", FileCreationMode.Private);
        /// <summary>
        /// All methods share this field and replace it on each call, so it holds only the editor of
        /// the latest write.
        /// </summary>
        private static ISharedPreferencesEditor editor;
       

        public static void UpdateOnlineStatus(bool status)
        {
            if (preferences != null)
            {
                editor = preferences.Edit();
            }

            if (preferences != null)
            {
                editor.PutString("availabilityStatus", status ? "1" : "0");
                editor.Apply();
            }
        }

        public static void UpdateNewRideAssigned(bool status)
        {
            if (preferences != null)
            {
                editor = preferences.Edit();
            }

            if (preferences != null)
            {
                editor.PutString("newRideAssigned", status ? "1" : "0");
                editor.Apply();
            }
        }

        public static void UpdateIsBackground(bool status)
        {
            if (preferences != null)
            {
                editor = preferences.Edit();
            }

            if (preferences != null)
            {
                editor.PutString("isBackground", status ? "1" : "0");
                editor.Apply();
            }
        }

        public static void SaveDriverToLocal(DriverModel model)
        {

            // A null model writes nothing and leaves earlier saved values in place.
            if (model == null)
            {
                return;
            }

            if (preferences != null)
            {
                editor = preferences.Edit();
            }

            if (preferences != null)
            {
                editor.PutString("uid", model.UID);
                editor.PutString("fullname", model.FullName);
                editor.PutString("phone", model.Phone);
                editor.PutString("email", model.Email);
                editor.PutString("driverCode", model.DriverCode);
                editor.PutString("carPlateNo", model.CarPlatNo);
                editor.PutString("profileUrl", model.ProfileUrl);
                editor.PutString("previousStatus", model.PreviusStatus ? "1" : "0");
                editor.PutString("status", model.Status ? "1" : "0");
                // Numeric fields are stored as text through ToString under the current culture, so
                // a reader must parse them the same way.
                editor.PutString("cancelledTripCount", model.CancelledTripcount.ToString());
                editor.PutString("totalRating", model.TotalRating.ToString());
                editor.PutString("numRatings", model.NumRatings.ToString());
                editor.PutString("signinMethod", model.SigninMethod);
                editor.PutString("vehicleBrand", model.VehicleBrand);
                editor.PutString("vehicleColor", model.VehicleColor);
                editor.PutString("vehicleModel", model.VehicleModel);
                editor.PutString("vehicleYear", model.VehicleYear.ToString());
                editor.PutString("referralDriverCode", model.ReferralDriverCode);
                editor.PutString("referralDriverID", model.ReferralDriverID);
                // All nineteen fields are committed together in one Apply call.
                editor.Apply();
            }
        }
    }

}
