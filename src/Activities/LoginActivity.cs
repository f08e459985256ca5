/*
 * Signs a driver in either with email and password or with a Google account exchanged for a
 * Firebase credential. Both paths end by calling driverDetailEventListener.Create with the
 * Firebase uid, and the DataChange handler opens MainActivity only when the returned record's key
 * matches that uid. A non-cancelable progress dialog is opened before each asynchronous step and
 * closed in the matching callback. OnCreate must bind the views before InitializeFirebase, and
 * InitializeFirebase must finish before any login click, because both paths use mAuth and the
 * driver listener set there. Failures are shown in an alert and reported to App Center Crashes.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.CoordinatorLayout.Widget;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Firebase.Auth;
using Firebase.Database;
using Google.Android.Material.TextField;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class LoginActivity : AppCompatActivity
    {

        /// <summary>
        /// ClassName and MethodName are added only when absent, so after the first failure the
        /// recorded method name stays the same for the activity's lifetime.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        Button loginButton;
        Button loginWithGoogleButton;
        /// <summary>
        /// OnActivityResult compares against this code to recognize the Google sign-in result.
        /// </summary>
        const int SIGNINWITHGOOGLE_REQUSET = 2000;
        TextInputLayout textInputEmail;
        TextInputLayout textInputPassword;
        CoordinatorLayout rootView;
        TextView clickToSignUp;
        FirebaseDatabase database;
        FirebaseAuth mAuth;
        FirebaseUser currentUser;
        /// <summary>
        /// The builder and the dialog it showed are kept together, and CloseProgressDialogue treats
        /// a non-null builder as meaning a progress dialog is open.
        /// </summary>
        AndroidX.AppCompat.App.AlertDialog.Builder alert;
        AndroidX.AppCompat.App.AlertDialog alertDialog;
        /// <summary>
        /// Set to "Google" by the Google button and compared case-insensitively in
        /// OnActivityResult.
        /// </summary>
        private string sigininMethod = string.Empty;
        /// <summary>
        /// Shared across Google sign-in attempts. LoginWithFirebase detaches its handlers before
        /// attaching them again, so each handler fires once per attempt.
        /// </summary>
        TaskCompletionListeners loginTaskCompletionListener = new TaskCompletionListeners();
        DriverDetailEventListener driverDetailEventListener;
        GoogleSignInOptions gso;
        GoogleApiClient googleApiClient;
        string fullname, phone, email, password, profileUrl;
        /// <summary>
        /// Holds the email from the Google account until the Firebase credential sign-in succeeds,
        /// when it is copied into the email field.
        /// </summary>
        string googleEmil;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                if (this.errorProperties != null && !this.errorProperties.ContainsKey("ClassName"))
                {
                    this.errorProperties.Add("ClassName", "LoginActivity");
                }
                this.SetContentView(Resource.Layout.LoginLayout);
                this.ConnectViews();
                // Runs after ConnectViews, so the Google client and buttons already exist when the
                // listener is wired.
                this.InitializeFirebase();
            }
            catch (Exception ex)
            {
                if (this.errorProperties != null && !this.errorProperties.ContainsKey("MethodName"))
                {
                    this.errorProperties.Add("MethodName", "OnCreate");
                }
                Crashes.TrackError(ex, this.errorProperties);
            }
        }

        private void InitializeFirebase()
        {
            try
            {
                this.mAuth = AppDataHelper.GetFirebaseAuth();
                this.currentUser = AppDataHelper.GetCurrentUser();
                this.database = AppDataHelper.GetDatabase();

                // Created and subscribed once here; each login only calls Create again with the
                // new uid, so the handlers are never attached twice.
                driverDetailEventListener = new DriverDetailEventListener();
                driverDetailEventListener.DataChange += DriverDetailEventListener_DataChange;
                driverDetailEventListener.Cancelled += DriverDetailEventListener_Cancelled;

            }
            catch (Exception ex)
            {
                if (this.errorProperties != null && !this.errorProperties.ContainsKey("MethodName"))
                {
                    this.errorProperties.Add("MethodName", "InitializeFirebase");
                }
                Crashes.TrackError(ex, this.errorProperties);
                this.ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
            }
        }

        /// <summary>
        /// Decides the outcome of both login paths once the driver record arrives. Example: if the
        /// snapshot key is "Ab12" and mAuth.Uid is "ab12", the case-insensitive compare returns 0
        /// and MainActivity starts.
        /// </summary>
        private void DriverDetailEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                // Closed first so that every branch below, including the exception path, leaves no
                // spinner behind.
                this.CloseProgressDialogue();
                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener _sender = sender as DriverDetailEventListener;

                    // A snapshot with a null value or no children means the signed-in account has
                    // no driver record.
                    if (_sender.Snapshot.Value != null && _sender.Snapshot.HasChildren)
                    {
                        DataSnapshot userDetail = _sender.Snapshot;

                        if (string.Compare(userDetail.Key, mAuth.Uid, true) == 0)
                        {
                            CloseProgressDialogue();
                            // This activity is not finished, so Back from MainActivity returns to
                            // the login screen.
                            StartActivity(typeof(MainActivity));
                        }
                        else
                        {
                            string errorMessage = this.Resources.GetString(Resource.String.message_auth_failed);
                            CloseProgressDialogue();
                            Google.Android.Material.Snackbar.Snackbar.Make(this.rootView, errorMessage, Google.Android.Material.Snackbar.Snackbar.LengthShort).Show();

                        }
                    }
                    else
                    {
                        string errorMessage = this.Resources.GetString(Resource.String.message_login_invalid_user);

                        CloseProgressDialogue();
                        Google.Android.Material.Snackbar.Snackbar.Make(this.rootView, errorMessage, Google.Android.Material.Snackbar.Snackbar.LengthShort).Show();


                        return;
                    }

                }

            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                this.ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null && !this.errorProperties.ContainsKey("MethodName"))
                {
                    this.errorProperties.Add("MethodName", "DriverDetailEventListener_DataChange");
                }
                Crashes.TrackError(ex, this.errorProperties);
            }

        }
        /// <summary>
        /// A cancelled driver lookup is shown as an error. If Error is null, ?. passes null and
        /// string.Format renders it as an empty string.
        /// </summary>
        private void DriverDetailEventListener_Cancelled(object sender, EventArgs e)
        {
            try
            {
                this.CloseProgressDialogue();
                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener _sender = sender as DriverDetailEventListener;

                    this.ShowError("Error", string.Format(ERROR_TEMPLATE, _sender.Error?.Message));

                }
            }
            catch (Exception ex)
            {
                if (this.errorProperties != null && !this.errorProperties.ContainsKey("MethodName"))
                {
                    this.errorProperties.Add("MethodName", "DriverDetailEventListener_Cancelled");
                }
                Crashes.TrackError(ex, this.errorProperties);

            }
        }
        /// <summary>
        /// Binds the login controls and builds the Google sign-in client that
        /// LoginWithGoogleButton_Click later uses to create its intent.
        /// </summary>
        private void ConnectViews()
        {
            try
            {
                this.loginButton = (Button)this.FindViewById(Resource.Id.loginButton);
                this.textInputEmail = (TextInputLayout)this.FindViewById(Resource.Id.textInputEmail);
                this.textInputPassword = (TextInputLayout)this.FindViewById(Resource.Id.textInputPassword);
                this.rootView = (CoordinatorLayout)this.FindViewById(Resource.Id.rootView);
                this.clickToSignUp = (TextView)this.FindViewById(Resource.Id.clickToSignUp);


                this.loginButton.Click += LoginButton_Click;
                this.clickToSignUp.Click += ClickToSignUp_Click;

                //Initialize google =============================================
                gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn).RequestIdToken("YOUR_GOOGLE_SERVER_CLIENT_ID.apps.googleusercontent.com")
                    .RequestEmail()
                    .Build();

                googleApiClient = new GoogleApiClient.Builder(this).AddApi(Auth.GOOGLE_SIGN_IN_API, gso).Build();
                googleApiClient.Connect();
                this.loginWithGoogleButton = (Button)this.FindViewById(Resource.Id.loginWithGoogleButton);
                this.loginWithGoogleButton.Click += LoginWithGoogleButton_Click;
            }
            catch (Exception ex)
            {
                this.ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);

            }
        }

        private void LoginWithGoogleButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Set before launching so that OnActivityResult accepts the result for this
                // request code.
                sigininMethod = "Google";
                // Closed again in OnActivityResult, whichever way the Google screen returns.
                this.ShowProgressDialogue();
                Intent signInIntent = Auth.GoogleSignInApi.GetSignInIntent(googleApiClient);
                this.StartActivityForResult(signInIntent, SIGNINWITHGOOGLE_REQUSET);
            }
            catch (Exception ex)
            {
                this.ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }

        }

        private void ClickToSignUp_Click(object sender, EventArgs e)
        {

            this.StartActivity(typeof(RegistrationActivity));
            return;

        }

        /// <summary>
        /// Each click creates a new listener object, so handlers from earlier attempts are not
        /// reused. The listeners are registered with this activity as scope, so Play Services drops
        /// them when the activity stops.
        /// </summary>
        private void LoginButton_Click(object sender, EventArgs e)
        {
            try
            {

                // The field text goes to Firebase exactly as typed, with no trimming or check for
                // empty input here.
                string email = this.textInputEmail.EditText.Text;
                string password = this.textInputPassword.EditText.Text;

                this.ShowProgressDialogue();
                TaskCompletionListeners taskCompletionListeners = new TaskCompletionListeners();
                taskCompletionListeners.Successful += TaskCompletionListener_Successful;
                taskCompletionListeners.Failure += TaskCompletionListener_Failure;

                this.mAuth.SignInWithEmailAndPassword(email, password)
                                     .AddOnSuccessListener(this, taskCompletionListeners)
                                     .AddOnFailureListener(this, taskCompletionListeners);

            }
            catch (Exception ex)
            {
                this.ShowError("Login", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);

            }

        }

        /// <summary>
        /// Shared by both login paths. The generic resource message is used unless the listener
        /// carries a failure exception, whose message then replaces it.
        /// </summary>
        private void TaskCompletionListener_Failure(object sender, EventArgs e)
        {
            try
            {
                string loginFailure = this.Resources.GetString(Resource.String.message_login_failed);
                this.CloseProgressDialogue();
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).failureException != null)
                {
                    loginFailure = (sender as TaskCompletionListeners).failureException.Message;
                }

                Google.Android.Material.Snackbar.Snackbar.Make(this.rootView, loginFailure, Google.Android.Material.Snackbar.Snackbar.LengthShort).Show();
            }
            catch (Exception ex)
            {

                this.ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// Email sign-in succeeded, so the driver record for the new uid is fetched. The progress
        /// dialog opened by LoginButton_Click stays up until DataChange or Cancelled closes it.
        /// </summary>
        private void TaskCompletionListener_Successful(object sender, EventArgs e)
        {

            try
            {
                this.driverDetailEventListener.Create(mAuth.Uid, true);
            }
            catch (Exception ex)
            {
                this.ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void ShowProgressDialogue()
        {
            try
            {
                alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this); // dialog

                alert.SetView(Resource.Layout.ProgressDailogItem);

                // A non-cancelable dialog cannot be dismissed with Back or an outside tap, so only
                // CloseProgressDialogue removes it.
                alert.SetCancelable(false);  // disable cancell of device

                // Show returns the created dialog, and that dialog is the object
                // CloseProgressDialogue dismisses.
                alertDialog = alert.Show();


            }
            catch (Exception ex)
            {
                if (this.errorProperties != null && !this.errorProperties.ContainsKey("MethodName"))
                {
                    this.errorProperties.Add("MethodName", "ShowProgressDialogue");
                }
                Crashes.TrackError(ex, this.errorProperties);
            }

        }
        /// <summary>
        /// Clears both fields after dismissing, so later calls, such as the repeated ones in
        /// DataChange, do nothing.
        /// </summary>
        private void CloseProgressDialogue()
        {
            if (alert != null)
            {
                alertDialog.Dismiss();
                alertDialog = null;
                alert = null;
            }
        }

        /// <summary>
        /// Same alert pattern as the dialog helpers, but with a fixed "Ok" label instead of a
        /// resource string.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton("Ok", (senderAlert, args) =>
                {
                    alert.Dispose();
                });

                alert.Show();
            }

            catch (Exception ex)
            {
                if (this.errorProperties != null && !this.errorProperties.ContainsKey("MethodName"))
                {
                    this.errorProperties.Add("MethodName", "ShowError");
                }
                Crashes.TrackError(ex, this.errorProperties);
            }

        }


        /// <summary>
        /// Closes the spinner opened by the Google button, then handles only results from the
        /// Google sign-in request.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {

            try
            {
                this.CloseProgressDialogue();
                base.OnActivityResult(requestCode, resultCode, data);

                // Result returned from launching the Intent from GoogleSignInApi.getSignInIntent(...);
                if (string.Compare(sigininMethod, "google", true) == 0 && requestCode == SIGNINWITHGOOGLE_REQUSET)
                {
                    GoogleSignInResult result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);

                    if (result.IsSuccess)
                    {
                        // Google Sign In was successful, authenticate with Firebase
                        GoogleSignInAccount account = result.SignInAccount;

                        // If account is null, googleEmil keeps its earlier value and
                        // LoginWithFirebase's catch handles the failed IdToken access.
                        if (account != null)
                        {
                            this.googleEmil = account.Email;
                        }
                        this.LoginWithFirebase(account);
                    }
                    else
                    {
                        this.OnGoogleAuhFailed();
                        // Google Sign In failed, update UI appropriately
                    }
                }
            }
            catch (Exception ex)
            {

                this.ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }

        }

        public void OnGoogleAuhFailed()
        {
            try
            {
                this.CloseProgressDialogue();
                string errorMessage = this.Resources.GetString(Resource.String.message_login_failed_with_google); ;

                Google.Android.Material.Snackbar.Snackbar.Make(this.rootView, errorMessage, Google.Android.Material.Snackbar.Snackbar.LengthShort).Show();


            }
            catch (Exception ex)
            {

                this.ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }

        }

        private void LoginWithFirebase(GoogleSignInAccount account)
        {
            try
            {
                // Builds a Firebase credential from the Google ID token alone, passing null as the
                // access token.
                AuthCredential credential = GoogleAuthProvider.GetCredential(account.IdToken, null);
                // Removing before adding keeps exactly one subscription of each handler. Without
                // it, a second Google attempt would run the success handler twice and start two
                // driver lookups.
                this.loginTaskCompletionListener.Successful -= TaskCompletionListener_OnGoogleSignInSuccess;
                this.loginTaskCompletionListener.Failure -= TaskCompletionListener_Failure;
                this.loginTaskCompletionListener.Successful += TaskCompletionListener_OnGoogleSignInSuccess;
                this.loginTaskCompletionListener.Failure += TaskCompletionListener_Failure;
                this.mAuth.SignInWithCredential(credential)
                              .AddOnSuccessListener(this.loginTaskCompletionListener)
                              .AddOnFailureListener(this.loginTaskCompletionListener);


            }
            catch (Exception ex)
            {

                this.ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// The spinner was already closed in OnActivityResult, so the close here changes nothing in
        /// that case. A new spinner is then opened for the driver lookup, which DataChange or
        /// Cancelled closes.
        /// </summary>
        private void TaskCompletionListener_OnGoogleSignInSuccess(object sender, EventArgs e)
        {
            try
            {
                this.CloseProgressDialogue();
                // Handles only a listener that carries a success result; otherwise nothing further
                // happens and no spinner remains.
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).successResult != null)
                {
                    this.textInputEmail.EditText.Text = this.googleEmil;
                    this.ShowProgressDialogue();
                    this.driverDetailEventListener.Create(mAuth.Uid, true);
                }
            }
            catch (Exception ex)
            {

                this.ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }

        }
    }
}
