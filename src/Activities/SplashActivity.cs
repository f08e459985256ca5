/*
 * Launch flow for the driver app: a launcher activity hands off at once to a second activity that
 * shows a start button. Tapping the button checks location, contacts and storage permissions,
 * requests them if any is missing, and resumes from the permission callback once all are granted.
 * A signed-in user with a network connection then triggers a driver-detail lookup behind a modal
 * progress dialog, and the lookup's result routes either to the main screen or to
 * login/registration. Exceptions caught in the handlers are shown in an alert and mostly reported
 * to App Center with a shared property dictionary.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using System;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Starts the real splash screen and finishes right away; with NoHistory also set,
            // pressing Back from later screens does not land on this empty activity.
            StartActivity(typeof(SplashScreenActivity));
            this.Finish();
        }
    }

    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = true)]
    public class SplashScreenActivity : AppCompatActivity
    {
        #region Variables
        /// <summary>
        /// Request code passed to RequestPermissions; OnRequestPermissionsResult acts only when the
        /// callback carries this same value (0).
        /// </summary>
        const int requestLocationId = 0;
        /// <summary>
        /// Everything is requested in one prompt. WriteExternalStorage is always requested but only
        /// checked below Android 11 (API R), so on newer devices a denial of that one permission
        /// does not block progress.
        /// </summary>
        readonly string[] permissionGroupLocation =
        {
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation,
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage,
            Manifest.Permission.ReadContacts
        };
        /// <summary>
        /// Composite format with one slot; callers fill {0} with an exception or listener error
        /// message.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";

        /// <summary>
        /// Created in InitDriverEventListener; LoadUI dereferences it, so that setup must have
        /// succeeded before the start button can lead to a lookup.
        /// </summary>
        DriverDetailEventListener driverEventListener = null;
        private string errorTitle;
        private Firebase.Auth.FirebaseAuth firebaseAuth;
        private Android.Widget.Button letsStartButton;
        /// <summary>
        /// alert and alertDialog are set together by ShowProgressDialogue and cleared together by
        /// CloseProgressDialogue; a non-null alert marks the progress dialog as open.
        /// </summary>
        private AlertDialog.Builder alert;
        private AlertDialog alertDialog;
        /// <summary>
        /// Shared App Center properties: ClassName is added once, and each catch block overwrites
        /// MethodName through the indexer before tracking, so the dictionary holds at most these
        /// two keys.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> errorProperties = new System.Collections.Generic.Dictionary<string, string>();

        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ConnectUIControl();
        }

        #region Functions

        private void ConnectUIControl()
        {
            try
            {
                // Read first so the catch below and later error dialogs have a title; if this line
                // throws, errorTitle stays null.
                errorTitle = Resources.GetString(Resource.String.text_title_error);
                // Dictionary.Add throws on an existing key, so this guard keeps a repeated call
                // from failing.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", "ExpressLoginRegisterActivity");
                }
                SetContentView(Resource.Layout.activity_splashscreen_layout);
                letsStartButton = FindViewById<Android.Widget.Button>(Resource.Id.letsStartButton);
                letsStartButton.Click += LetsStartButton_Click;

                // Each of these two methods has its own try/catch, so a Firebase setup failure
                // does not stop the listener from being created.
                InitializeFirebase();
                InitDriverEventListener();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ConnectUIControl";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }

        private void InitializeFirebase()
        {
            try
            {
                AppDataHelper.GetDatabase();
                // Kept for DriverEventListener_DataChange, which compares the snapshot key with
                // this instance's Uid.
                firebaseAuth = Firebase.Auth.FirebaseAuth.Instance;
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "InitializeFirebase";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }

        private void LetsStartButton_Click(object sender, EventArgs e)
        {
            try
            {
                // When a permission is missing, this returns false after firing a request, and
                // LoadUI runs later from OnRequestPermissionsResult instead.
                if (CheckLocationPermission())
                {
                    LoadUI();
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "LetsStartButton_Click";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }

        private bool CheckLocationPermission()
        {
            bool isAllPermissionGranted = false;
            // Any single missing permission triggers the request. Example: on API 30 or later,
            // with the first four granted and WriteExternalStorage denied, the last clause is
            // skipped and the method returns true.
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted
                || AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted
                || AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadContacts) != Android.Content.PM.Permission.Granted
                || AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted
                    || (Build.VERSION.SdkInt < BuildVersionCodes.R && AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted))
            {
                isAllPermissionGranted = false;
                // Asynchronous: the system shows the prompt and answers through
                // OnRequestPermissionsResult with requestLocationId.
                RequestPermissions(permissionGroupLocation, requestLocationId);
            }
            else
            {
                isAllPermissionGranted = true;
            }

            return isAllPermissionGranted;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                if (requestCode == requestLocationId)
                {
                    // Re-queries the live grant state with the same five checks instead of reading
                    // grantResults, so the outcome matches CheckLocationPermission.
                    if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted ||
                        AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted ||
                        AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadContacts) != Android.Content.PM.Permission.Granted ||
                        AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted ||
                        (Build.VERSION.SdkInt < BuildVersionCodes.R && AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted))
                    {
                        // If anything is still denied, the user is told and stays on this screen;
                        // tapping the button again calls RequestPermissions again.
                        UtilityHelper.ShowError(errorTitle, Resources.GetString(Resource.String.text_allpermissionnotallow), Resources.GetString(Resource.String.text_button_ok), this);
                        return;
                    }
                    LoadUI();
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Three outcomes: no signed-in user goes straight to login/registration; no connection
        /// shows an alert and stays here; otherwise the progress dialog opens and the driver lookup
        /// starts, finishing in one of the listener's event handlers.
        /// </summary>
        private void LoadUI()
        {
            var user = AppDataHelper.GetCurrentUser();
            if (user == null)
            {
                StartActivity(typeof(ExpressLoginRegisterActivity));
                this.Finish();
                return;
            }

            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                UtilityHelper.ShowError(errorTitle, Resources.GetString(Resource.String.text_checknetworkconnection), Resources.GetString(Resource.String.text_button_ok), this);
                return;
            }
            ShowProgressDialogue();
            // The progress dialog is not cancelable, so it stays up until DataChange or Cancelled
            // calls CloseProgressDialogue.
            driverEventListener.Create(user.Uid, true);
        }

        private void InitDriverEventListener()
        {
            try
            {
                // The handlers are attached once here, and each LoadUI call goes through this same
                // instance's Create.
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "InitRiderEventListener";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }

        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            CloseProgressDialogue();
            // The dialog is closed first so the error alert is not left behind it; if the
            // listener's Error is null, string.Format fills the slot with an empty string.
            if (sender != null && sender is DriverDetailEventListener)
            {
                var driverEventListener = sender as DriverDetailEventListener;
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, driverEventListener.Error?.Message));
            }
        }

        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                CloseProgressDialogue();
                if (sender != null && sender is DriverDetailEventListener)
                {
                    var driverEventListener = sender as DriverDetailEventListener;
                    // Reaching MainActivity needs a listener sender, a snapshot with a value and
                    // children, and a key equal to the signed-in Uid; any miss goes to
                    // login/registration.
                    if (driverEventListener.Snapshot.Value != null && driverEventListener.Snapshot.HasChildren)
                    {
                        var snapshot = driverEventListener.Snapshot;
                        // The comparison ignores case: key "abc" and Uid "ABC" give 0 and count as
                        // a match.
                        if (string.Compare(snapshot.Key, firebaseAuth.Uid, true) == 0)
                        {
                            StartActivity(typeof(MainActivity));
                            this.Finish();
                        }
                        else { GoToLoginRegisterActivity(); }
                    }
                    else { GoToLoginRegisterActivity(); }
                }
                else { GoToLoginRegisterActivity(); }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "DriverEventListener_DataChange";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }

        private void GoToLoginRegisterActivity()
        {
            StartActivity(typeof(ExpressLoginRegisterActivity));
            this.Finish();
        }

        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string textButtonOk = Resources.GetString(Resource.String.text_button_ok);

                // This local builder shadows the alert field, so showing an error leaves the
                // progress-dialog state used by CloseProgressDialogue untouched.
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(textButtonOk, (senderAlert, args) =>
                {
                    alert.Dispose();
                });
                alert.Show();
            }
            catch (Exception ex)
            {
                // Failures here are only reported, not shown, which keeps ShowError from calling
                // itself.
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ShowError";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }

        private void ShowProgressDialogue()
        {
            alert = new AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.layoutprogressdialogue);
            alert.SetCancelable(false);
            // Show returns the created dialog, which is kept so CloseProgressDialogue can dismiss
            // it.
            alertDialog = alert.Show();
        }

        private void CloseProgressDialogue()
        {
            // Guarding on alert and clearing both fields makes any later call do nothing, so
            // DataChange and Cancelled can each call it.
            if (alert != null)
            {
                alertDialog.Dismiss();
                alertDialog = null;
                alert = null;
            }
        }

        #endregion
    }
}
