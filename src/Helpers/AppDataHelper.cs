/*
 * Wraps the Firebase database, auth and messaging-token singletons, and reads the signed-in
 * driver's profile from the private "userinfo" preferences. Text getters give an empty string for
 * a key that was never stored. The cash referral balance is stored as invariant-culture text and
 * read back as a double, which is 0 when the text is absent or unparsable. SaveDriverInfoLocal
 * passes the model to PrfilePreference and then writes that balance itself.
 */
using System.Globalization;
using Android.App;
using Android.Content;
using ExpressDriver.DataModels;
using Firebase.Auth;
using Firebase.Database;

namespace ExpressDriver.Helpers
{
    /// <summary>
    /// Firebase entry points and the signed-in driver's locally stored profile ("userinfo"
    /// preferences, written by PrfilePreference).
    /// </summary>
    public static class AppDataHelper
    {
        /// <summary>
        /// The preferences are opened on each access, not cached.
        /// </summary>
        private static ISharedPreferences Preferences => Application.Context.GetSharedPreferences("userinfo", FileCreationMode.Private);

        public static FirebaseDatabase GetDatabase()
        {
            return FirebaseDatabase.Instance;
        }

        public static FirebaseAuth GetFirebaseAuth()
        {
            return FirebaseAuth.Instance;
        }

        public static FirebaseUser GetCurrentUser()
        {
            return FirebaseAuth.Instance.CurrentUser;
        }

        public static void SaveDriverInfoLocal(DriverModel model)
        {
            // PrfilePreference receives the model even when it is null; only the balance write
            // below is skipped for null.
            PrfilePreference.SaveDriverToLocal(model);
            if (model != null)
            {
                // The invariant culture keeps a dot as the separator, matching the parse in
                // GetCashReferralBalance: 12.5 is stored as "12.5".
                Preferences.Edit().PutString("cashReferralBalance", model.CashReferralBalance.ToString(CultureInfo.InvariantCulture)).Apply();
            }
        }

        public static string GetFCMToken()
        {
            return Firebase.Iid.FirebaseInstanceId.Instance.Token;
        }

        /// <summary>
        /// The dialable number of a stored phone such as "+20.1001234567": code and number joined.
        /// </summary>
        public static string GetNumber(string phone)
        {
            // Every dot is removed, not only the first; null stays null.
            return phone?.Replace(".", string.Empty);
        }

        public static string GetFullname()
        {
            return Preferences.GetString("fullname", string.Empty);
        }

        public static string GetEmail()
        {
            return Preferences.GetString("email", string.Empty);
        }

        public static string GetDriverCode()
        {
            return Preferences.GetString("driverCode", string.Empty);
        }

        public static string GetPreviousStatus()
        {
            return Preferences.GetString("previousStatus", string.Empty);
        }

        public static double GetCashReferralBalance()
        {
            double balance;
            // The null default makes the parse fail, so a balance that was never saved reads as 0.
            return double.TryParse(Preferences.GetString("cashReferralBalance", null), NumberStyles.Float, CultureInfo.InvariantCulture, out balance) ? balance : 0;
        }

        /// <summary>
        /// The status as the screens show it: "ended" gives "Ended".
        /// </summary>
        public static string GetTripStatusDesc(string status)
        {
            // Lowercasing first matters because ToTitleCase leaves all-capital words alone:
            // "ARRIVED" becomes "Arrived" only after ToLowerInvariant.
            return string.IsNullOrEmpty(status) ? string.Empty : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(status.ToLowerInvariant());
        }
    }
}
