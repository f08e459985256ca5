/*
 * Reads the fare settings node from the Firebase realtime database, turns each child into a
 * FareSettingModel field and caches the result as strings in the private faresetting shared
 * preferences. Create must run first: it opens the preferences editor, resolves the settings
 * reference and registers this object as a one-shot or continuous listener, after which Firebase
 * calls OnDataChange or OnCancelled. Update writes a subset of the model back to the same
 * reference. RemoveEventListener detaches the listener and clears the reference, so later Update
 * calls do nothing. Failures inside Create, Update and OnDataChange are reported to App Center
 * rather than thrown.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Firebase.Database;
using Java.Lang;
using Java.Util;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.EventListeners
{
    public class SettingDetailEventListener : Java.Lang.Object, IValueEventListener
    {
        /// <summary>
        /// Opened once per instance, when the object is constructed, from the application context,
        /// so it does not depend on any activity; the cache lives in that named private file.
        /// </summary>
        ISharedPreferences preferences = global::Android.App.Application.Context.GetSharedPreferences("faresetting", FileCreationMode.Private);
        /// <summary>
        /// Only Create assigns this. OnDataChange writes every cached value through it, so Create
        /// must have run before any data arrives, and Create's order of steps ensures that.
        /// </summary>
        ISharedPreferencesEditor editor;
        private FirebaseDatabase database;
        private DatabaseReference settingRef;
        /// <summary>
        /// Raised from OnCancelled after Error has been set, so a handler can read Error from the
        /// sender.
        /// </summary>
        public event EventHandler Cancelled;
        public event EventHandler DataChange;
        public DatabaseError Error { get; private set; }
        public DataSnapshot Snapshot { get; private set; }
        /// <summary>
        /// Firebase calls this when the read is refused or the listener is dropped; the error is
        /// stored before the event fires.
        /// </summary>
        public void OnCancelled(DatabaseError error)
        {
            Error = error;
            Cancelled?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Builds a FareSettingModel from the snapshot one field at a time and, when preferences
        /// are open, overwrites the whole cache with it. Children that are absent or fail to parse
        /// keep the model's default, so they are cached as "0" rather than skipped.
        /// </summary>
        public void OnDataChange(DataSnapshot data)
        {
            bool isParsed;
            double fare;
            // Must match the pattern Update uses when it writes createdOn; otherwise the
            // ParseExact below throws for every record.
            string dateFormat = @"yyyy-MM-dd HH:mm:ss";
            try
            {
                // A null value or a leaf node means there is no settings object, so nothing is
                // parsed and the existing cache stays as it was.
                if (data.Value != null && data.HasChildren)
                {
                    // Starts from defaults: 0 for numbers, false for flags and a null UID. Each
                    // block below replaces one field only when its child is usable.
                    FareSettingModel model = new FareSettingModel();
                    // The id is taken as text without parsing; if settingId is missing it stays
                    // null.
                    if (data.HasChild("settingId") && !string.IsNullOrEmpty(Convert.ToString(data.Child("settingId"))))
                    {
                        model.UID = Convert.ToString(data.Child("settingId").Value);
                    }
                    // Worked case: a stored "12.75" parses to 12.75. A stored "12,75" fails,
                    // because the invariant culture with the Float style allows no group
                    // separators, so BasicFare keeps 0.
                    if (data.HasChild("basicFare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("basicFare"))))
                    {
                        // Fares are read with a decimal point, as stored, whatever the device's
                        // culture.
                        isParsed = double.TryParse(Convert.ToString(data.Child("basicFare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        // The shared fare variable is copied only when parsing succeeded, because
                        // TryParse sets it to 0 on failure.
                        if (isParsed)
                        {
                            model.BasicFare = fare;
                        }
                    }
                    if (data.HasChild("tollFare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("tollFare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("tollFare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.TollFare = fare;
                        }
                    }
                    if (data.HasChild("taxFare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("taxFare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("taxFare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.TaxFare = fare;
                        }
                    }
                    if (data.HasChild("timeFare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("timeFare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("timeFare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.TimeFare = fare;
                        }
                    }
                    if (data.HasChild("shortDistanceStartAt") && !string.IsNullOrEmpty(Convert.ToString(data.Child("shortDistanceStartAt"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("shortDistanceStartAt").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.ShortDistanceStartAt = fare;
                        }
                    }
                    if (data.HasChild("shortDistanceFare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("shortDistanceFare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("shortDistanceFare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.ShortDistanceFare = fare;
                        }
                    }
                    if (data.HasChild("regularFare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("regularFare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("regularFare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.RegularFare = fare;
                        }
                    }
                    // A flag is true only for the text "1", compared ignoring case. A stored 1 or
                    // "1" gives true, while "true", "0" or any other value gives false.
                    if (data.HasChild("timeFareEnabled") && !string.IsNullOrEmpty(Convert.ToString(data.Child("timeFareEnabled"))))
                    {
                        model.TimeFareEnabled = string.Compare(Convert.ToString(data.Child("timeFareEnabled").Value), "1", true) == 0 ? true : false;
                    }
                    if (data.HasChild("shortDistanceFareEnabled") && !string.IsNullOrEmpty(Convert.ToString(data.Child("shortDistanceFareEnabled"))))
                    {
                        model.ShortDistanceFareEnabled = string.Compare(Convert.ToString(data.Child("shortDistanceFareEnabled").Value), "1", true) == 0 ? true : false;
                    }
                    // Kept in its own try so that a missing or badly formatted createdOn is logged
                    // and leaves CreatedOn at its default, instead of stopping the range and fee
                    // fields that follow. A missing child converts to an empty string, which
                    // ParseExact rejects.
                    try
                    {
                        model.CreatedOn = DateTime.ParseExact(Convert.ToString(data.Child("createdOn").Value), dateFormat, CultureInfo.InvariantCulture);
                    }
                    catch (System.Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                    // Read after createdOn, so a bad date does not stop this flag from loading.
                    if (data.HasChild("fareRangesEnabled") && !string.IsNullOrEmpty(Convert.ToString(data.Child("fareRangesEnabled"))))
                    {
                        model.FareRangesEnabled = string.Compare(Convert.ToString(data.Child("fareRangesEnabled").Value), "1", true) == 0 ? true : false;
                    }
                    // The range entries are parsed independently of each other; nothing here
                    // checks that a From is below its To or that ranges do not overlap.
                    if (data.HasChild("range1From") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range1From"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range1From").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range1From = fare;
                        }
                    }
                    if (data.HasChild("range1To") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range1To"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range1To").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range1To = fare;
                        }
                    }
                    if (data.HasChild("range1Fare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range1Fare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range1Fare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range1Fare = fare;
                        }
                    }
                    if (data.HasChild("range2From") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range2From"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range2From").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range2From = fare;
                        }
                    }
                    if (data.HasChild("range2To") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range2To"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range2To").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range2To = fare;
                        }
                    }
                    if (data.HasChild("range2Fare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range2Fare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range2Fare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range2Fare = fare;
                        }
                    }
                    if (data.HasChild("range3From") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range3From"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range3From").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range3From = fare;
                        }
                    }
                    if (data.HasChild("range3To") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range3To"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range3To").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range3To = fare;
                        }
                    }
                    if (data.HasChild("range3Fare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range3Fare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range3Fare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range3Fare = fare;
                        }
                    }
                    if (data.HasChild("range4From") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range4From"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range4From").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range4From = fare;
                        }
                    }
                    // Range 4 is read with a start and a fare only; no end value is taken for it.
                    if (data.HasChild("range4Fare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("range4Fare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("range4Fare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.Range4Fare = fare;
                        }
                    }
                    if (data.HasChild("cancelFee") && !string.IsNullOrEmpty(Convert.ToString(data.Child("cancelFee"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("cancelFee").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.CancelFee = fare;
                        }
                    }
                    if (data.HasChild("cancelRiderTimeStartAt") && !string.IsNullOrEmpty(Convert.ToString(data.Child("cancelRiderTimeStartAt"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("cancelRiderTimeStartAt").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.CancelRiderTimeStartAt = fare;
                        }
                    }
                    if (data.HasChild("stopFare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("stopFare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("stopFare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.StopFare = fare;
                        }
                    }
                    // Both referral values follow the same rule as the fares: parse, or keep 0.
                    if (data.HasChild("referralRiderCommFare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("referralRiderCommFare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("referralRiderCommFare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.ReferralRiderCommFare = fare;
                        }
                    }
                    if (data.HasChild("referralDriverCommFare") && !string.IsNullOrEmpty(Convert.ToString(data.Child("referralDriverCommFare"))))
                    {
                        isParsed = double.TryParse(Convert.ToString(data.Child("referralDriverCommFare").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out fare);
                        if (isParsed)
                        {
                            model.ReferralDriverCommFare = fare;
                        }
                    }
                    // Every key is written on each change, including keys whose children were
                    // missing, so values from an earlier snapshot are replaced rather than kept.
                    // CreatedOn is not cached.
                    if (preferences != null)
                    {
                        // A null id is passed on as null, which Android's preferences editor
                        // treats as removing the settingId key.
                        editor.PutString("settingId", model.UID);
                        // Numbers are cached with a decimal point, e.g. 2.5 as "2.5", as their
                        // readers parse them.
                        editor.PutString("basicFare", Convert.ToString(model.BasicFare, CultureInfo.InvariantCulture));
                        editor.PutString("tollFare", Convert.ToString(model.TollFare, CultureInfo.InvariantCulture));
                        editor.PutString("taxFare", Convert.ToString(model.TaxFare, CultureInfo.InvariantCulture));
                        editor.PutString("timeFare", Convert.ToString(model.TimeFare, CultureInfo.InvariantCulture));
                        editor.PutString("shortDistanceStartAt", Convert.ToString(model.ShortDistanceStartAt, CultureInfo.InvariantCulture));
                        editor.PutString("shortDistanceFare", Convert.ToString(model.ShortDistanceFare, CultureInfo.InvariantCulture));
                        editor.PutString("regularFare", Convert.ToString(model.RegularFare, CultureInfo.InvariantCulture));
                        // Flags are stored as "1" or "0", the same text the parser above turns
                        // back into true and false.
                        editor.PutString("timeFareEnabled", model.TimeFareEnabled ? "1" : "0");
                        editor.PutString("shortDistanceFareEnabled", model.ShortDistanceFareEnabled ? "1" : "0");
                        editor.PutString("fareRangesEnabled", model.FareRangesEnabled ? "1" : "0");
                        editor.PutString("range1From", Convert.ToString(model.Range1From, CultureInfo.InvariantCulture));
                        editor.PutString("range1To", Convert.ToString(model.Range1To, CultureInfo.InvariantCulture));
                        editor.PutString("range1Fare", Convert.ToString(model.Range1Fare, CultureInfo.InvariantCulture));
                        editor.PutString("range2From", Convert.ToString(model.Range2From, CultureInfo.InvariantCulture));
                        editor.PutString("range2To", Convert.ToString(model.Range2To, CultureInfo.InvariantCulture));
                        editor.PutString("range2Fare", Convert.ToString(model.Range2Fare, CultureInfo.InvariantCulture));
                        editor.PutString("range3From", Convert.ToString(model.Range3From, CultureInfo.InvariantCulture));
                        editor.PutString("range3To", Convert.ToString(model.Range3To, CultureInfo.InvariantCulture));
                        editor.PutString("range3Fare", Convert.ToString(model.Range3Fare, CultureInfo.InvariantCulture));
                        editor.PutString("range4From", Convert.ToString(model.Range4From, CultureInfo.InvariantCulture));
                        editor.PutString("range4Fare", Convert.ToString(model.Range4Fare, CultureInfo.InvariantCulture));
                        editor.PutString("cancelFee", Convert.ToString(model.CancelFee, CultureInfo.InvariantCulture));
                        editor.PutString("cancelRiderTimeStartAt", Convert.ToString(model.CancelRiderTimeStartAt, CultureInfo.InvariantCulture));
                        editor.PutString("stopFare", Convert.ToString(model.StopFare, CultureInfo.InvariantCulture));
                        editor.PutString("referralDriverCommFare", Convert.ToString(model.ReferralDriverCommFare, CultureInfo.InvariantCulture));
                        editor.PutString("referralRiderCommFare", Convert.ToString(model.ReferralRiderCommFare, CultureInfo.InvariantCulture));
                        // Apply commits to memory at once and writes the file in the background.
                        // If any earlier line threw, this line is skipped and the pending edits
                        // stay in the editor until a later Apply on it.
                        editor.Apply();
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failure anywhere outside the createdOn block ends the parse here; it is
                // reported to App Center and not rethrown into the Firebase callback.
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Writes a subset of the model to the settings node: the id, seven numeric values,
        /// createdOn and two flags. Range, cancel, stop and referral values and fareRangesEnabled
        /// are not written, so they keep whatever the database already holds.
        /// </summary>
        public void Update(FareSettingModel model)
        {
            try
            {
                // Does nothing before Create or after RemoveEventListener, because settingRef is
                // null then.
                if (settingRef != null && model != null)
                {
                    // Each SetValue is a separate write, not one atomic update, so a continuous
                    // listener from Create(false) may see OnDataChange between fields and cache a
                    // partly updated mix.
                    settingRef.Child("settingId").SetValue(model.UID);
                    // Numbers are sent as invariant-culture strings, e.g. 3.5 as "3.5", which
                    // OnDataChange parses with the same culture.
                    settingRef.Child("basicFare").SetValue(Convert.ToString(model.BasicFare, CultureInfo.InvariantCulture));
                    settingRef.Child("tollFare").SetValue(Convert.ToString(model.TollFare, CultureInfo.InvariantCulture));
                    settingRef.Child("taxFare").SetValue(Convert.ToString(model.TaxFare, CultureInfo.InvariantCulture));
                    settingRef.Child("timeFare").SetValue(Convert.ToString(model.TimeFare, CultureInfo.InvariantCulture));
                    settingRef.Child("shortDistanceStartAt").SetValue(Convert.ToString(model.ShortDistanceStartAt, CultureInfo.InvariantCulture));
                    settingRef.Child("shortDistanceFare").SetValue(Convert.ToString(model.ShortDistanceFare, CultureInfo.InvariantCulture));
                    settingRef.Child("regularFare").SetValue(Convert.ToString(model.RegularFare, CultureInfo.InvariantCulture));
                    // Uses the same pattern as dateFormat in OnDataChange, with HH for the 24-hour
                    // clock, so the value written here parses back.
                    settingRef.Child("createdOn").SetValue(model.CreatedOn.ToString(@"yyyy-MM-dd HH:mm:ss"));
                    // Flags are written as the integers 1 and 0; read back they become the text
                    // "1" or "0", which the comparison in OnDataChange maps to true and false.
                    settingRef.Child("timeFareEnabled").SetValue(model.TimeFareEnabled ? 1 : 0);
                    settingRef.Child("shortDistanceFareEnabled").SetValue(model.ShortDistanceFareEnabled ? 1 : 0);
                }
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Safe to call more than once; later calls find settingRef null and do nothing.
        /// </summary>
        public void RemoveEventListener()
        {
            // Detaches this object from the same reference it was attached to, then drops both
            // references; the preferences and editor stay open.
            if (settingRef != null)
            {
                settingRef.RemoveEventListener(this);
                settingRef = null;
                database = null;
            }
        }
        /// <summary>
        /// Order matters here: the editor is opened before the listener is added, because Firebase
        /// may call OnDataChange as soon as the data is available, and that method writes through
        /// the editor.
        /// </summary>
        public void Create(bool isListenerForSingleValue)
        {
            try
            {
                if (preferences != null)
                {
                    editor = preferences.Edit();
                }
                database = AppDataHelper.GetDatabase();
                // Calling Create twice without RemoveEventListener replaces settingRef, and the
                // first registration then has no reference left through which it can be removed.
                settingRef = database.GetReference("zenvira/admin/setting/fresetting");
                // A single-value listener gets one OnDataChange or OnCancelled call and is then
                // dropped by Firebase; a value event listener keeps receiving every later change
                // until RemoveEventListener runs.
                if (isListenerForSingleValue)
                {
                    settingRef.AddListenerForSingleValueEvent(this);
                }
                else
                {
                    settingRef.AddValueEventListener(this);
                }
            }
            catch (System.Exception e)
            {
                // If the database helper or GetReference throws, the error is logged and
                // settingRef keeps its previous value.
                Crashes.TrackError(e);
            }
        }
    }
}
