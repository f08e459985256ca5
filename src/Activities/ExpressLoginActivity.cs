/*
 * Signs a driver in through Firebase Authentication by one of three routes: e-mail and password,
 * Google, or the Facebook login button. Each route ends in a Firebase sign-in whose success
 * handler asks driverEventListener for the driver record under the Firebase uid.
 * DriverEventListener_DataChange then checks that the record matches the uid, refreshes the
 * messaging token and stores the driver locally. It then either starts the e-mail verification
 * flow or opens MainActivity. OnCreate must run ConnectUIControl first, because the handlers rely
 * on firebaseAuth, driverEventListener and callBackManager being set there. All routes share the
 * progress dialog fields, sigininMethod and the emailSend flag.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Maps;
using Android.Gms.Tasks;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Messaging;
using Firebase.Storage;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;
using Uri = Android.Net.Uri;
using static Android.Provider.Settings;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Login.Widget;
using Xamarin.Facebook;
using Microsoft.AppCenter.Crashes;
using System.Diagnostics;
using Android.Locations;
using ExpressDriver.EventListeners;
using static ExpressDriver.EventListeners.DriverDetailEventListener;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// Implementing IFacebookCallback lets the Facebook LoginButton report its outcome straight to
    /// OnSuccess, OnError and OnCancel on this activity once OnActivityResult hands the result to
    /// callBackManager.
    /// </summary>
    [Activity(Label = "@string/app_name",
     Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressLoginActivity : AndroidX.AppCompat.App.AppCompatActivity, IFacebookCallback
    {
        /// <summary>
        /// Requested all at once under request code requestLocationId, even though the grant check
        /// skips the write-storage entry from Android 11 on.
        /// </summary>
        readonly string[] permissionGroupLocation =
        {
            Manifest.Permission.AccessCoarseLocation,Manifest.Permission.AccessFineLocation
            ,Manifest.Permission.ReadExternalStorage
            ,Manifest.Permission.WriteExternalStorage
            ,Manifest.Permission.ReadContacts
        };


        /// <summary>
        /// Builder and shown dialog for the progress spinner. ShowProgressDialogue overwrites both
        /// each time, so CloseProgressDialogue can only dismiss the most recently shown one.
        /// </summary>
        AndroidX.AppCompat.App.AlertDialog.Builder alert;
        AndroidX.AppCompat.App.AlertDialog alertDialog;

        /// <summary>
        /// The {0} slot receives the caught exception's Message.
        /// </summary>
        const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";

        /// <summary>
        /// Extra properties sent with crash reports. Every Add is guarded by ContainsKey because
        /// Dictionary.Add throws on a duplicate key, so the first MethodName recorded stays for the
        /// life of the activity.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();

        /// <summary>
        /// Request code that OnRequestPermissionsResult matches to recognise the answer to
        /// CheckAppPermission's request.
        /// </summary>
        const int requestLocationId = 0;

        /// <summary>
        /// Loaded before the layout in OnCreate so later catch blocks have a title to show. It
        /// stays null if that lookup itself throws.
        /// </summary>
        string errorTitle;

        /// <summary>
        /// Holds "Email", "Google" or "facebook". OnActivityResult compares it to "google" ignoring
        /// case, so the capitalised value still matches.
        /// </summary>
        string sigininMethod;

        DriverModel CurrentDriverModel;

        /// <summary>
        /// Firebase handles, all assigned in InitializeFirebase.
        /// </summary>
        FirebaseStorage storage;
        StorageReference storageRef;
        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;

        /// <summary>
        /// The Facebook button and the manager that turns its activity result into
        /// IFacebookCallback calls.
        /// </summary>
        LoginButton registerMethodFaceBookBtn;
        ICallbackManager callBackManager;

        LinearLayout layoutLoginRootView, layoutLoginAccount, layoutLoginSocialMediaButtons;
        ImageView imgLoginBackBtn;
        TextInputLayout txtLoginEmail, txtLoginPassword;
        Button btnLoginContinue, btnLoginGoogle;
        TextView txtLoginForgetPasswordLabel;


        /// <summary>
        /// Built once in InitGoogleSignIn and reused on later Google taps.
        /// </summary>
        GoogleSignInOptions gso;

        /// <summary>
        /// Distinguishes the Google sign-in result from the Facebook one in OnActivityResult.
        /// </summary>
        int GOOGLE_SIGIN_REQUEST = 2001;

        /// <summary>
        /// Created and connected once in InitGoogleSignIn. GetSignInIntent needs it to build the
        /// Google account picker intent.
        /// </summary>
        private GoogleApiClient googleApiClient;
        private GoogleSignInAccount googleAccount;

        /// <summary>
        /// Set true once a verification e-mail has been sent. From then on isEmailVefied reloads
        /// the user and checks instead of sending again.
        /// </summary>
        bool emailSend;
        /// <summary>
        /// Shared by all three sign-in routes. Its DataChange and Cancelled events carry the
        /// looked-up driver record or the failure.
        /// </summary>
        DriverDetailEventListener driverEventListener;
        /// <summary>
        /// Filled from the snapshot in DriverEventListener_DataChange.
        /// SendEmailtaskCompletionListener_Success reads its Email for the confirmation text.
        /// </summary>
        DriverModel driverModel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // Added only once, since Dictionary.Add would throw if OnCreate ran again on the
                // same instance.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", "ExpressRegisterActivity");
                }

                errorTitle = Resources.GetString(Resource.String.generic_error_title);

                // The layout must be set before ConnectUIControl, because every FindViewById there
                // searches activity_login.
                SetContentView(Resource.Layout.activity_login);
                ConnectUIControl();
            }
            catch (Exception ex)
            {
                // The error dialog needs errorTitle. If the failure happened before that string
                // was loaded, the dialog shows a null title.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "OnCreate");
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }

        private void ConnectUIControl()
        {
            try
            {
                // A fresh, empty model for this screen.
                CurrentDriverModel = new DriverModel();

                layoutLoginRootView = (LinearLayout)FindViewById(Resource.Id.layoutLoginRootView);
                layoutLoginAccount = (LinearLayout)FindViewById(Resource.Id.layoutLoginAccount);
                layoutLoginSocialMediaButtons = (LinearLayout)FindViewById(Resource.Id.layoutLoginSocialMediaButtons);

                txtLoginEmail = (TextInputLayout)FindViewById(Resource.Id.txtLoginEmail);
                txtLoginPassword = (TextInputLayout)FindViewById(Resource.Id.txtLoginPassword);

                imgLoginBackBtn = (ImageView)FindViewById(Resource.Id.imgLoginBackBtn);
                // If any lookup above returns null, the += throws. The catch below then shows an
                // error and all later wiring and the three Init calls are skipped.
                imgLoginBackBtn.Click += ImgLoginBackBtn_Click;

                btnLoginContinue = (Button)FindViewById(Resource.Id.btnLoginContinue);
                btnLoginContinue.Click += BtnLoginContinue_Click;

                btnLoginGoogle = (Button)FindViewById(Resource.Id.btnLoginGoogle);
                btnLoginGoogle.Click += BtnLoginGoogle_Click;

                errorTitle = Resources.GetString(Resource.String.generic_error_title);

                txtLoginForgetPasswordLabel = (TextView)FindViewById(Resource.Id.txtLoginForgetPasswordLabel);
                txtLoginForgetPasswordLabel.Click += TxtLoginForgetPasswordLabel_Click;

                // The order matters: Firebase must exist before any sign-in can start, and the
                // driver listener must exist before a success handler calls Create. InitFaceBook
                // comes last, and a failure in it is caught here as well.
                InitializeFirebase();
                InitDriverEventListener();
                InitFaceBook();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns true only when all five permissions are already granted (storage write only
        /// before Android 11, which never grants it). Otherwise it starts the system request and
        /// returns false, so callers abort. The user has to tap the sign-in button again after
        /// granting, because OnRequestPermissionsResult does not resume sign-in.
        /// </summary>
        bool CheckAppPermission()
        {
            bool status = false;

            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadContacts) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) != Permission.Granted || (Build.VERSION.SdkInt < BuildVersionCodes.R && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted))
            {
                status = false;
                // Asks for every entry of permissionGroupLocation, including ones already granted.
                // The answer arrives in OnRequestPermissionsResult with code requestLocationId.
                RequestPermissions(permissionGroupLocation, requestLocationId);
            }
            else
            {
                status = true;
            }

            return status;
        }

        /// <summary>
        /// This only reports a refusal. If any of the five permissions (storage write only before
        /// Android 11) is still missing after the dialog, an error is shown and nothing else happens.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                // The grant state is re-read with CheckSelfPermission instead of reading
                // grantResults. This way the same five-way test as CheckAppPermission decides,
                // whatever subset the dialog showed.
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                if (requestCode == requestLocationId)
                {
                    if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadContacts) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) != Permission.Granted || (Build.VERSION.SdkInt < BuildVersionCodes.R && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted))
                    {
                        UtilityHelper.ShowError(errorTitle, Resources.GetString(Resource.String.location_permission_denied_message)
                            , Resources.GetString(Resource.String.generic_close_btn_label), this);
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The checks run in a fixed order. Form validation comes first so field errors appear
        /// without a permission prompt, then permissions, then connectivity, then the verification
        /// gate, and finally the Firebase call.
        /// </summary>
        private async void BtnLoginContinue_Click(object sender, EventArgs e)
        {
            if (!isValidLoginForm())
                return;

            if (!CheckAppPermission())
                return;

            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.generic_error_title), Resources.GetString(Resource.String.network_unavailable_error_message));
                return;
            }

            if (firebaseAuth == null && firebaseAuth.CurrentUser == null)
                return;

            // Only applies when a user is already signed in but unverified. Example: on the first
            // tap with emailSend false, isEmailVefied sends the verification mail and returns
            // false, so this tap stops here. A later tap reloads the user and proceeds only once
            // the address is verified.
            if (firebaseAuth != null && firebaseAuth.CurrentUser != null && !firebaseAuth.CurrentUser.IsEmailVerified && !await isEmailVefied())
                return;

            SigninWithEmail();
        }

        private void SigninWithEmail()
        {
            try
            {
                // Checked again because SendEmailtaskCompletionListener_Failure also calls this
                // method directly, bypassing the click handler.
                if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
                {
                    ShowError(Resources.GetString(Resource.String.generic_error_title), Resources.GetString(Resource.String.network_unavailable_error_message));
                    return;
                }

                // Trim is applied to the password as well, so a password typed as " abc " is sent
                // as "abc".
                string email = txtLoginEmail.EditText.Text.Trim();
                string password = txtLoginPassword.EditText.Text.Trim();

                sigininMethod = "Email";

                // This dialog stays up through sign-in. It is closed by
                // TaskCompletionListener_Failure or by the driver listener's DataChange or
                // Cancelled handler.
                ShowProgressDialogue();

                // One object serves as both the success and the failure listener. Its Successful
                // or Failure event, raised by the Firebase task, routes to the handlers below.
                TaskCompletionListeners successEventListener = new TaskCompletionListeners();
                successEventListener.Successful += TaskCompletionListener_Success;
                successEventListener.Failure += TaskCompletionListener_Failure;

                firebaseAuth.SignInWithEmailAndPassword(email, password).AddOnSuccessListener(successEventListener).AddOnFailureListener(successEventListener);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs after e-mail and password sign-in succeeds. It loads the driver record keyed by the
        /// Firebase uid once; the Google and Facebook paths read it once too.
        /// </summary>
        private void TaskCompletionListener_Success(object sender, EventArgs e)
        {
            try
            {
                if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
                {
                    // The dialog opened in SigninWithEmail is closed here because no lookup will
                    // follow to close it.
                    CloseProgressDialogue();
                    ShowError(Resources.GetString(Resource.String.generic_error_title), Resources.GetString(Resource.String.network_unavailable_error_message));
                    return;
                }

                // The result of this request comes back through DriverEventListener_DataChange or
                // DriverEventListener_Cancelled, and both close the progress dialog.
                driverEventListener.Create(firebaseAuth.Uid, true);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Used as the failure handler for the e-mail, Google and Facebook sign-ins. It prefers
        /// Firebase's own exception text over the generic resource message.
        /// </summary>
        private void TaskCompletionListener_Failure(object sender, EventArgs e)
        {
            string defaultFailureMessage = Resources.GetString(Resource.String.login_failure_error_message);
            string title = Resources.GetString(Resource.String.login_failure_error_title);

            try
            {
                CloseProgressDialogue();

                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).failureException != null)
                {
                    defaultFailureMessage = (sender as TaskCompletionListeners).failureException.Message;
                }

                ShowError(title, defaultFailureMessage);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Validates both fields on every call, so the password and e-mail errors can appear
        /// together. The result is false if either field fails.
        /// </summary>
        private bool isValidLoginForm()
        {
            bool isValid = true;

            string password = txtLoginPassword.EditText.Text.Trim();
            if (string.IsNullOrEmpty(password) || string.IsNullOrWhiteSpace(password))
            {
                txtLoginPassword.Error = Resources.GetString(Resource.String.login_password_blank_error);

                if (isValid)
                {
                    isValid = false;
                }
            }

            string email = txtLoginEmail.EditText.Text.Trim();
            if (string.IsNullOrEmpty(email) || string.IsNullOrWhiteSpace(email))
            {
                txtLoginEmail.Error = Resources.GetString(Resource.String.login_email_blank_error);

                if (isValid)
                {
                    isValid = false;
                }
            }
            else
            {
                bool isValidEmail = false;

                try
                {
                    // MailAddress throws FormatException on malformed input. For example "driver@"
                    // fails, while "a@b" passes because no domain suffix is required.
                    new MailAddress(email);

                    isValidEmail = true;
                }
                catch (FormatException)
                {
                    isValidEmail = false;
                }
                catch (Exception)
                {
                    isValidEmail = false;
                }

                if (!isValidEmail)
                {
                    txtLoginEmail.Error = Resources.GetString(Resource.String.login_email_invalid_error);

                    if (isValid)
                    {
                        isValid = false;
                    }
                }
            }

            return isValid;
        }

        private void ImgLoginBackBtn_Click(object sender, EventArgs e)
        {
            // Finish removes this screen from the back stack, so Back from the next screen does
            // not return here.
            StartActivity(typeof(ExpressLoginRegisterActivity));
            this.Finish();
        }

        private void TxtLoginForgetPasswordLabel_Click(object sender, EventArgs e)
        {
            // Finish removes this screen from the back stack, so Back from the next screen does
            // not return here.
            StartActivity(typeof(ExpressResetPasswordActivity));
            this.Finish();
        }

        private void BtnLoginGoogle_Click(object sender, EventArgs e)
        {
            try
            {
                if (!CheckAppPermission())
                    return;

                if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
                {
                    ShowError(Resources.GetString(Resource.String.generic_error_title), Resources.GetString(Resource.String.network_unavailable_error_message));
                    return;
                }

                // Must run before GetSignInIntent, which needs googleApiClient built with the
                // options that request an ID token.
                InitGoogleSignIn();

                // Set before the picker starts so OnActivityResult's "google" test matches when
                // the result returns.
                sigininMethod = "Google";

                // Closed in OnActivityResult when the Google result arrives.
                ShowProgressDialogue();

                Android.Content.Intent intent = Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInIntent(googleApiClient);
                StartActivityForResult(intent, GOOGLE_SIGIN_REQUEST);
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // The Facebook LoginButton starts its own activity without setting sigininMethod.
                // So any request code other than the Google one, whatever was tried before, is
                // treated as the Facebook result and forwarded to the callback manager.
                // The manager then calls OnSuccess, OnError or OnCancel.
                if (requestCode != GOOGLE_SIGIN_REQUEST)
                {
                    if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
                    {
                        ShowError(Resources.GetString(Resource.String.generic_error_title), Resources.GetString(Resource.String.network_unavailable_error_message));
                        return;
                    }

                    ShowProgressDialogue();

                    sigininMethod = "facebook";

                    callBackManager.OnActivityResult(requestCode, (int)resultCode, data);
                    return;
                }

                // A Google result is acted on only when sigininMethod still holds "google" in any
                // case. Any other value, including null, leaves the result ignored.
                if (string.Compare(sigininMethod, "google", true) == 0 && requestCode == GOOGLE_SIGIN_REQUEST)
                {

                    if (string.Compare(sigininMethod, "google", true) == 0)
                    {
                        // The picker's dialog is closed here. SiginInWithGoogle opens a new one
                        // for the Firebase step.
                        CloseProgressDialogue();
                    }
                    // The account is read from the intent only in this branch, and the intent may
                    // come back without one.
                    GoogleSignInResult result = Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInResultFromIntent(data);

                    if (result.IsSuccess)
                    {
                        GoogleSignInAccount account = result.SignInAccount;
                        SiginInWithGoogle(account);
                    }
                    else
                    {
                        // Result.Status is shown as text inside the google_signerror_message
                        // format.
                        ShowError(errorTitle, string.Format(Resources.GetString(Resource.String.google_signerror_message), result.Status.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void SiginInWithGoogle(GoogleSignInAccount account)
        {
            try
            {
                if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
                {
                    ShowError(Resources.GetString(Resource.String.generic_error_title), Resources.GetString(Resource.String.network_unavailable_error_message));
                    return;
                }

                googleAccount = account;

                // The ID token is present because InitGoogleSignIn's options call RequestIdToken.
                // No access token is passed.
                AuthCredential credential = GoogleAuthProvider.GetCredential(account.IdToken, null);

                TaskCompletionListeners taskCompletionListeners = new TaskCompletionListeners();
                taskCompletionListeners.Successful += new EventHandler(TaskCompletionListener_OnGoogleSignInSuccess);
                taskCompletionListeners.Failure += TaskCompletionListener_Failure;

                // Shown again because OnActivityResult closed the previous dialog before this
                // call.
                ShowProgressDialogue();

                firebaseAuth.SignInWithCredential(credential).AddOnSuccessListener(taskCompletionListeners).AddOnFailureListener(taskCompletionListeners);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void TaskCompletionListener_OnGoogleSignInSuccess(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens unless the listener carries a result.
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).successResult != null)
                {
                    // Unlike the e-mail route, the dialog is closed before the driver lookup
                    // rather than by its handlers.
                    CloseProgressDialogue();

                    driverEventListener.Create(firebaseAuth.Uid, true);
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void InitializeFirebase()
        {
            try
            {
                // The database comes from AppDataHelper, while auth and storage are the default
                // instances.
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                storage = FirebaseStorage.Instance;

                storageRef = storage.GetReferenceFromUrl("gs://sample-bucket.example");
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void InitDriverEventListener()
        {
            try
            {
                // Create is called on this listener later. These subscriptions must already be in
                // place so its answer reaches this activity.
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "InitRiderEventListener");
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }


        /// <summary>
        /// Closes the spinner and shows the listener's Error. With the ?. operator a null Error
        /// formats the template with an empty detail.
        /// </summary>
        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            CloseProgressDialogue();
            if (sender != null && sender is DriverDetailEventListener)
            {
                DriverDetailEventListener data = sender as DriverDetailEventListener;
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, data.Error?.Message));
            }
        }


        /// <summary>
        /// The outcome of a driver lookup decides where the user goes. A snapshot with data whose
        /// key equals the signed-in uid (ignoring case) is a successful login. A snapshot with no
        /// value or no children, or a key mismatch, shows a login failure snackbar. A sender that
        /// is not the listener sends the user back to the login/register screen.
        /// </summary>
        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                CloseProgressDialogue();

                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener data = sender as DriverDetailEventListener;

                    if (data.Snapshot.Value != null && data.Snapshot.HasChildren)
                    {
                        DataSnapshot dataSnapshot = data.Snapshot;

                        if (string.Compare(dataSnapshot.Key, firebaseAuth.Uid, true) == 0)
                        {
                            // The messaging token is written under the driver key before the model
                            // is built and saved locally.
                            UpdateFCMToken(dataSnapshot.Key);

                            driverModel = new DriverModel(dataSnapshot);
                            AppDataHelper.SaveDriverInfoLocal(driverModel);
                            CloseProgressDialogue();

                            // An unverified user stays on this screen. isEmailVefied then sends
                            // the mail or shows the reminder dialog instead of opening
                            // MainActivity.
                            if (firebaseAuth != null && firebaseAuth.CurrentUser != null && !firebaseAuth.CurrentUser.IsEmailVerified)
                            {
                                isEmailVefied();
                            }
                            else
                            {
                                // Finish keeps Back from MainActivity returning to the login form.
                                StartActivity(typeof(MainActivity));
                                this.Finish();
                            }
                        }
                        else
                        {
                            string message = Resources.GetString(Resource.String.login_failure_message);

                            Snackbar.Make(layoutLoginRootView, message, Snackbar.LengthShort).Show();
                        }
                    }
                    else
                    {
                        string message = Resources.GetString(Resource.String.login_failure_message);

                        CloseProgressDialogue();
                        Snackbar.Make(layoutLoginRootView, message, Snackbar.LengthShort).Show();
                    }
                }
                else
                {
                    GoToLoginRegisterActivity();
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "DriverEventListener_DataChange");
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }

        private void UpdateFCMToken(string id)
        {
            // When the listener is missing, the token is not written at all.
            if (driverEventListener != null)
            {
                driverEventListener.UpdateFCMToken(id, AppDataHelper.GetFCMToken());
            }
        }

        private void GoToLoginRegisterActivity()
        {
            StartActivity(typeof(ExpressLoginRegisterActivity));
            Finish();
        }

        /// <summary>
        /// Returns true only after a reload confirms the address is verified. If the user is
        /// unverified and no mail has been sent, it sends one and returns false without reloading.
        /// Otherwise it reloads and reads the flag. It also returns false when offline, when there
        /// is no current user, or when anything throws.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> isEmailVefied()
        {
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.generic_error_title), Resources.GetString(Resource.String.network_unavailable_error_message));
                return false;
            }

            bool isVerified = false;

            try
            {
                string proceedlabel = Resources.GetString(Resource.String.generic_proceed_label);
                string cancelbtnlabel = Resources.GetString(Resource.String.generic_cancel_btn_label);
                string title = Resources.GetString(Resource.String.email_verification_title);
                string message = Resources.GetString(Resource.String.email_verification_message);

                if (firebaseAuth != null && firebaseAuth.CurrentUser != null)
                {
                    if (!firebaseAuth.CurrentUser.IsEmailVerified && !emailSend)
                    {
                        SendEmailVerfication();
                    }
                    else
                    {
                        // Reload refreshes the user from Firebase. IsEmailVerified is read once
                        // the reload has finished.
                        await firebaseAuth.CurrentUser.ReloadAsync();

                        isVerified = firebaseAuth.CurrentUser.IsEmailVerified;

                        if (!firebaseAuth.CurrentUser.IsEmailVerified)
                        {
                            // Shown only when the reload still reports the address as unverified.
                            // Proceed sends a new mail, and Cancel only disposes the builder.
                            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                            alert.SetTitle(title);
                            alert.SetMessage(message);
                            alert.SetPositiveButton(proceedlabel, (senderAlert, args) =>
                            {
                                SendEmailVerfication();
                            });

                            alert.SetNegativeButton(cancelbtnlabel, (senderAlert, args) =>
                            {
                                alert.Dispose();
                            });

                            Dialog dialog = alert.Create();
                            dialog.Show();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return isVerified;
        }

        private void SendEmailVerfication()
        {
            // A verification mail is sent only to a signed-in, still-unverified user. Otherwise
            // nothing happens and no spinner is shown.
            if (firebaseAuth != null && firebaseAuth.CurrentUser != null && !firebaseAuth.CurrentUser.IsEmailVerified)
            {
                TaskCompletionListeners taskCompletionListeners = new TaskCompletionListeners();
                taskCompletionListeners.Successful += SendEmailtaskCompletionListener_Success;
                taskCompletionListeners.Failure += SendEmailtaskCompletionListener_Failure;

                // Closed by whichever send handler runs.
                ShowProgressDialogue();
                firebaseAuth.CurrentUser.SendEmailVerification().AddOnSuccessListener(taskCompletionListeners).AddOnFailureListener(taskCompletionListeners);

            }
        }

        /// <summary>
        /// Reports a failed verification send. An expired user token also triggers a new e-mail
        /// sign-in, which reads the current form fields. The error dialog is still shown in that
        /// case.
        /// </summary>
        private void SendEmailtaskCompletionListener_Failure(object sender, EventArgs e)
        {
            string sendFailureFormat = Resources.GetString(Resource.String.email_verification_sendingemail_failure_message);
            string resultMessage;
            string title = Resources.GetString(Resource.String.email_verification_title);

            try
            {
                CloseProgressDialogue();

                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).failureException != null)
                {
                    TaskCompletionListeners data = (sender as TaskCompletionListeners);

                    if (data.failureException is FirebaseAuthException)
                    {
                        FirebaseAuthException ex = data.failureException as FirebaseAuthException;

                        // Firebase's error code is compared ignoring case.
                        if (string.Compare(ex.ErrorCode, "ERROR_USER_TOKEN_EXPIRED", true) == 0)
                        {
                            SigninWithEmail();
                        }
                    }


                    resultMessage = string.Format(sendFailureFormat, (sender as TaskCompletionListeners).failureException.Message);
                }
                else
                {
                    resultMessage = Resources.GetString(Resource.String.email_verification_sendingemail_failure_default_message);
                }

                ShowError(title, resultMessage);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Marks the mail as sent, so later isEmailVefied calls reload instead of resending. It
        /// then confirms to the user.
        /// </summary>
        private void SendEmailtaskCompletionListener_Success(object sender, EventArgs e)
        {
            string message;
            string cancelbtnlabel = Resources.GetString(Resource.String.generic_close_btn_label);
            string title = Resources.GetString(Resource.String.email_verification_title);
            try
            {
                CloseProgressDialogue();
                emailSend = true;
                // Uses driverModel's address when a record has been loaded, and an empty string
                // otherwise.
                message = string.Format(Resources.GetString(Resource.String.email_verification_sendingemail_success_message), driverModel != null ? driverModel.Email : string.Empty);

                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(message);

                alert.SetNegativeButton(cancelbtnlabel, (senderAlert, args) =>
                {
                    alert.Dispose();
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Sends the verification mail only when the completed task succeeded. A failed task is
        /// ignored here.
        /// </summary>
        private void AuthCompletionListener_Complete(object sender, EventArgs e)
        {
            try
            {
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).completeTask != null)
                {
                    Android.Gms.Tasks.Task task = (sender as TaskCompletionListeners).completeTask;

                    if (task.IsSuccessful)
                    {
                        SendEmailVerfication();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "AuthCompletionListener_Complete");
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows Firebase's exception message when the listener has one, and the generic login
        /// failure text otherwise.
        /// </summary>
        private void AuthCompletionListener_Failure(object sender, EventArgs e)
        {
            string resultMessage = Resources.GetString(Resource.String.login_failure_error_message);
            try
            {
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).failureException != null)
                {
                    resultMessage = (sender as TaskCompletionListeners).failureException.Message;
                }

                ShowError(errorTitle, resultMessage);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "AuthCompletionListener_Failure");
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }


        #region GOOGLE API INIT
        /// <summary>
        /// Both parts are built lazily so repeated Google taps reuse them. Connect is called only
        /// when the client is first created.
        /// </summary>
        private void InitGoogleSignIn()
        {
            if (gso == null)
            {
                gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestIdToken("YOUR_SERVER_CLIENT_ID.apps.googleusercontent.com")
                .RequestEmail()
                .Build();
            }


            if (googleApiClient == null)
            {
                googleApiClient = new GoogleApiClient.Builder(this)
                .AddApi(Android.Gms.Auth.Api.Auth.GOOGLE_SIGN_IN_API, gso)
                .Build();

                googleApiClient.Connect();
            }
        }
        #endregion



        #region FACEBOOK API INITIALIZATION AND EVENTS
        /// <summary>
        /// Asks Facebook for the public profile and e-mail scopes. Registering this activity as the
        /// callback makes callBackManager deliver the login outcome to OnSuccess, OnError or
        /// OnCancel.
        /// </summary>
        void InitFaceBook()
        {
            registerMethodFaceBookBtn = FindViewById<LoginButton>(Resource.Id.registerMethodFaceBookBtn);
            registerMethodFaceBookBtn.SetPermissions(new List<string>() { "public_profile", "email" });

            callBackManager = CallbackManagerFactory.Create();

            registerMethodFaceBookBtn.RegisterCallback(callBackManager, this);
        }


        /// <summary>
        /// A cancelled Facebook login only closes the progress dialog.
        /// </summary>
        public void OnCancel()
        {
            CloseProgressDialogue();
        }

        /// <summary>
        /// Closes the spinner opened in OnActivityResult. It puts Facebook's message into a format
        /// when one is present, and uses the plain resource text otherwise.
        /// </summary>
        public void OnError(FacebookException error)
        {
            string resultMessage = Resources.GetString(Resource.String.facebook_signerror_message);

            try
            {
                CloseProgressDialogue();
                if (error != null && !string.IsNullOrEmpty(error.Message))
                {
                    resultMessage = string.Format(Resources.GetString(Resource.String.facebook_exceptionerror_message), error.Message);
                }

                ShowError(errorTitle, resultMessage);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The Facebook access token becomes a Firebase credential. A result that is not a
        /// LoginResult makes `as` yield null, and the token read then throws into the catch below.
        /// </summary>
        public void OnSuccess(Java.Lang.Object result)
        {
            try
            {
                LoginResult loginResult = result as LoginResult;

                AuthCredential credential = FacebookAuthProvider.GetCredential(loginResult.AccessToken.Token);

                TaskCompletionListeners taskCompletionListeners = new TaskCompletionListeners();
                taskCompletionListeners.Successful += TaskCompletionListener_OnFacebookSignInSuccess;
                taskCompletionListeners.Failure += TaskCompletionListener_Failure;

                // The spinner from OnActivityResult stays open until the Facebook success handler
                // or TaskCompletionListener_Failure closes it.
                firebaseAuth.SignInWithCredential(credential).AddOnSuccessListener(taskCompletionListeners).AddOnFailureListener(taskCompletionListeners);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void TaskCompletionListener_OnFacebookSignInSuccess(object sender, EventArgs e)
        {
            try
            {
                // Mirrors the Google success handler: it closes the spinner, then looks up the
                // driver record for the uid.
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).successResult != null)
                {
                    CloseProgressDialogue();

                    driverEventListener.Create(firebaseAuth.Uid, true);
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }


        #endregion

        /// <summary>
        /// Shows a dismissable AppCompat dialog with a single close button. If showing it fails,
        /// the error is only reported to crash tracking and nothing is shown.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string cancelbtnlabel = Resources.GetString(Resource.String.generic_close_btn_label);

                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);

                alert.SetTitle(title);
                alert.SetMessage(errorMessage);

                alert.SetNegativeButton(cancelbtnlabel, (senderAlert, args) =>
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
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }

        private void ShowProgressDialogue()
        {
            alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.layout_progress_dialog);
            // Not cancellable, so the user cannot dismiss it and only CloseProgressDialogue
            // removes it.
            alert.SetCancelable(false);

            alertDialog = alert.Show();
        }

        private void CloseProgressDialogue()
        {
            // Both fields are cleared together, so a repeat call is a no-op. For example, the
            // Google success handler closes the dialog, and the two later Close calls in
            // DriverEventListener_DataChange then do nothing.
            if (alert != null)
            {
                alertDialog.Dismiss();
                alertDialog = null;
                alert = null;
            }
        }
    }
}
