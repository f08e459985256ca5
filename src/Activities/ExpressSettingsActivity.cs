/*
 * Settings screen for a signed-in driver that moves to the change-password, change-email, contact,
 * mobile-number, document or main screen, finishing itself on each move. OnCreate sets the layout,
 * wires the buttons and reads the current Firebase user. Only when a user exists does it subscribe
 * a DriverDetailEventListener for that user's id. Each data change builds a DriverModel from the
 * snapshot, and SetUIFromModel shows the email and password buttons for drivers whose sign-in
 * method is email. Cancellations and exceptions are shown in an alert, and exceptions are also
 * sent to App Center Crashes.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using Firebase.Auth;
using Firebase.Database;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressSettingsActivity : AppCompatActivity
    {
        const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";

        #region Declaration
        /// <summary>
        /// Set at the start of ConnectUIControl, so it is ready before InitializeFirebase might
        /// need it for an error alert.
        /// </summary>
        string errorTitle;

        /// <summary>
        /// Context sent to Crashes. MethodName is added only when absent, so the first method to
        /// record it keeps its name.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        #region UI
        private LinearLayout settingsRootView;
        private Button btnSettingsChangePassword;
        private Button btnSettingsChangeEmail;
        private Button btnSettingscontactus;
        private Button btnSettingsUpdateMobile;
        private Button btnSettingsUpdateDocument;
        private ImageView settingsBackBtn;
        #endregion
        #region Firebase
        private FirebaseAuth firebaseAuth;
        private FirebaseDatabase firebaseDatabase;
        private FirebaseUser currentUser;
        #endregion
        #region Model
        /// <summary>
        /// Null until the first snapshot that has a value and children arrives; every later such
        /// data change replaces it.
        /// </summary>
        private DriverModel CurrentDriverModel = null;
        #endregion
        #region Listener
        /// <summary>
        /// Created only when a user is signed in; otherwise it stays null.
        /// </summary>
        DriverDetailEventListener driverEventListener;
        #endregion
        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.express_settings_layout);
            // ConnectUIControl runs first so the buttons exist before a data change reaches
            // SetUIFromModel. InitializeFirebase must set currentUser before
            // InitDriverEventListener checks it.
            ConnectUIControl();
            InitializeFirebase();
            InitDriverEventListener();
        }

        private void ConnectUIControl()
        {
            errorTitle = Resources.GetString(Resource.String.generic_error_title);
            settingsRootView = FindViewById<LinearLayout>(Resource.Id.settingsRootView);

            btnSettingsChangePassword = FindViewById<Button>(Resource.Id.btnSettingsChangePassword);
            btnSettingsChangePassword.Click += BtnSettingsChangePassword_Click;

            settingsBackBtn = FindViewById<ImageView>(Resource.Id.settingsBackBtn);
            settingsBackBtn.Click += SettingsBackBtn_Click;

           btnSettingsChangeEmail = FindViewById<Button>(Resource.Id.btnSettingsChangeEmail);
            btnSettingsChangeEmail.Click += BtnSettingsChangeEmail_Click;

            btnSettingscontactus = FindViewById<Button>(Resource.Id.btnSettingscontactus);
            btnSettingscontactus.Click += BtnSettingscontactus_Click;

            btnSettingsUpdateMobile = FindViewById<Button>(Resource.Id.btnSettingsUpdateMobile);
            btnSettingsUpdateMobile.Click += BtnSettingsUpdateMobile_Click;

            btnSettingsUpdateDocument = FindViewById<Button>(Resource.Id.btnSettingsUpdateDocument);
            btnSettingsUpdateDocument.Click += BtnSettingsUpdateDocument_Click;
        }
        /// <summary>
        /// Each navigation handler starts its target and finishes this activity, so pressing back
        /// on the target does not return here.
        /// </summary>
        private void BtnSettingsUpdateDocument_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(ExpressUploadDocumentActivity));
            Finish();
        }

        private void BtnSettingsUpdateMobile_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(ExpressChangeMobileNoActivity));
            Finish();
        }

        private void BtnSettingscontactus_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(ExpressContactusActivity));
            Finish();
        }
        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                // CurrentUser is null when nobody is signed in; InitDriverEventListener then skips
                // the subscription.
                currentUser = firebaseAuth.CurrentUser;
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        #region Driver Event Listener
        private void InitDriverEventListener()
        {
            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverDetailEventListener_DataChange;
                driverEventListener.Cancelled += DriverDetailEventListener_Cancelled;
                // Create is given the Firebase user id. Both handlers expect the listener itself
                // as sender and read its Snapshot or Error.
                driverEventListener.Create(currentUser.Uid);
            }
        }

        private void DriverDetailEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverDetailEventListener)
            {
                DriverDetailEventListener driverDetailEventListener = (sender as DriverDetailEventListener);
                // Because of the ?. on Error, a missing error still shows the template, with {0}
                // formatted as empty text.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, driverDetailEventListener.Error?.Message));
            }
        }

        private void DriverDetailEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener driverDetailEventListener = (sender as DriverDetailEventListener);
                    // Snapshots with no value or no children are ignored and leave the current
                    // model and buttons unchanged.
                    if (driverDetailEventListener.Snapshot.Value != null && driverDetailEventListener.Snapshot.HasChildren)
                    {
                        DataSnapshot snapshot = driverDetailEventListener.Snapshot;
                        CurrentDriverModel = new DriverModel(snapshot);                      
                        SetUIFromModel();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(DriverDetailEventListener_DataChange));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        #endregion
        private void SetUIFromModel()
        {
            // The comparison ignores case, so "Email" or "EMAIL" also qualifies. Any other or
            // empty sign-in method leaves both buttons at the visibility set in the layout.
            if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.SigninMethod) && string.Compare(CurrentDriverModel.SigninMethod, "email", ignoreCase: true) == 0)
            {
                btnSettingsChangeEmail.Visibility = Android.Views.ViewStates.Visible;
                btnSettingsChangePassword.Visibility = Android.Views.ViewStates.Visible;
            }
        }

        /// <summary>
        /// Shows an alert with one OK button that disposes the builder. If that fails, the
        /// exception is reported, recording ShowError as MethodName only when no method name is
        /// already stored.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string okButtonText = Resources.GetString(Resource.String.ok_generic_text);
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(okButtonText, (senderAlert, args) =>
                {
                    alert.Dispose();
                });
                alert.Show();
            }
            catch (Exception ex)
            {
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "ShowError");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        private void BtnSettingsChangeEmail_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(ExpressChangeEmailActivity));
            Finish();
        }

        /// <summary>
        /// Back always starts MainActivity instead of relying on the previous back-stack entry.
        /// </summary>
        private void SettingsBackBtn_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(MainActivity));
            Finish();
        }

        private void BtnSettingsChangePassword_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(ExpressChangePasswordActivity));
            Finish();
        }
    }
}
