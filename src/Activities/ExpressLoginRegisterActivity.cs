/*
 * Shows the entry screen that sends the user on to the login or register activity, after checking
 * that the required permissions and a network connection are in place. OnCreate sets up the error
 * context and the layout, then ConnectUIControl wires the two buttons and checks the permission
 * group. When everything is already granted, LoadUI runs at once; otherwise the system prompt's
 * answer arrives in OnRequestPermissionsResult, which checks again and then calls LoadUI. LoadUI
 * signs out any Facebook and Google session, but only when the network is available. Every caught
 * exception is reported to App Center Crashes, most of them with errorProperties naming this class
 * and the method that failed.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Facebook.Login;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", MainLauncher = false, Theme = "@style/ExpressTheme", Icon = "@mipmap/ic_launcher", NoHistory = false)]
    public class ExpressLoginRegisterActivity : AppCompatActivity
    {
        /// <summary>
        /// All entries go to the system in a single RequestPermissions call; despite the field's
        /// name, the group also holds the storage and contacts permissions.
        /// </summary>
        private readonly string[] permissionGroupLocation =
        {
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation,
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage,
            Manifest.Permission.ReadContacts
        };
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// Request code passed to RequestPermissions; OnRequestPermissionsResult acts only on a
        /// result carrying this same value of 0.
        /// </summary>
        const int requestLocationId = 0;
        private string errorTitle;

        /// <summary>
        /// Custom properties attached to Crashes.TrackError reports. The same dictionary is shared
        /// by every method, so MethodName always holds the most recent failing method.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        private Button btnLoginRegisterLogin;
        private Button btnLoginRegisterRegister; 
        /// <summary>
        /// The builder and the dialog are set together by ShowProgressDialogue and cleared together
        /// by CloseProgressDialogue.
        /// </summary>
        private AlertDialog.Builder alert;
        private AlertDialog alertDialog;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // Loaded first so the catch block below has a title; if this lookup itself throws,
                // the error dialog is shown with a null title.
                errorTitle = Resources.GetString(Resource.String.error_title_internal);
                // The ClassName key is only added once per instance; each failure sets MethodName
                // to its own method, so every report names the method that failed.
                if (errorProperties != null)
                {
                    if (!errorProperties.ContainsKey("ClassName"))
                    {
                        errorProperties.Add("ClassName",
                            nameof(ExpressLoginRegisterActivity));
                    }
                }
                // The layout must be set before ConnectUIControl, because FindViewById looks up
                // both buttons inside it.
                SetContentView(Resource.Layout.ExpressLoginRegisterView);
                ConnectUIControl();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, System.String.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = nameof(OnCreate);
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        private void ConnectUIControl()
        {
            try
            {
                btnLoginRegisterLogin = FindViewById<Button>(Resource.Id.btnLoginRegisterLogin);
                btnLoginRegisterLogin.Click += BtnLoginRegisterLogin_Click;
                btnLoginRegisterRegister = FindViewById<Button>(Resource.Id.btnLoginRegisterRegister);
                btnLoginRegisterRegister.Click += BtnLoginRegisterRegister_Click;
                // When something is missing, CheckLocationPermission has already started the
                // request and returns false; LoadUI then runs later from
                // OnRequestPermissionsResult instead of here.
                if (CheckLocationPermission())
                {
                    LoadUI();
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, String.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = nameof(ConnectUIControl);
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        private void LoadUI()
        {
            // Without a connection only the network error dialog is shown and the social sign-out
            // is skipped.
            bool isNetworkEnable = UtilityHelper.CheckInternetConnection(ApplicationContext);
            if (!isNetworkEnable)
            {
                UtilityHelper.ShowError(errorTitle, Resources.GetString(Resource.String.network_connection), Resources.GetString(Resource.String.cancel), this);
            }
            else
            {
                SignoutFromFacebookGoogle();
            }
        }

        /// <summary>
        /// Returns true only when every required permission is held. When it returns false it has
        /// also issued the request as a side effect, so each call made while a permission is
        /// missing prompts the user again.
        /// </summary>
        private bool CheckLocationPermission()
        {

            bool isAllPermissionGranted = false;
            // All five permissions must be granted (storage write only before Android 11, which
            // never grants it); if any one is missing, the whole group is requested again,
            // including those already granted.
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadContacts) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted
                || (Build.VERSION.SdkInt < BuildVersionCodes.R && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted))
            {
                isAllPermissionGranted = false;
                // The request is asynchronous: the result comes back later through
                // OnRequestPermissionsResult, tagged with requestLocationId.
                this.RequestPermissions(permissionGroupLocation, requestLocationId);
            }
            else
            {
                isAllPermissionGranted = true;
            }
            return isAllPermissionGranted;
        }

        /// <summary>
        /// Rereads the actual grant state with the same condition used in CheckLocationPermission,
        /// rather than reading grantResults. If anything is still missing, it shows the
        /// permission-denied dialog and does not ask again.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                if (requestCode == requestLocationId)
                {
                    if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadContacts) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted
                || (Build.VERSION.SdkInt < BuildVersionCodes.R && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted))
                    {
                        UtilityHelper.ShowError(errorTitle, Resources.GetString(Resource.String.user_permission_denied), Resources.GetString(Resource.String.cancel), this);
                    }
                    else
                    {
                        LoadUI();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reported without errorProperties and without showing a dialog to the user.
                Crashes.TrackError(ex, null);
            }
        }

        /// <summary>
        /// The two try blocks are independent, so a failure in the Facebook logout does not stop
        /// the Google sign-out. Each block tags its own MethodName.
        /// </summary>
        private void SignoutFromFacebookGoogle()
        {
            try
            {
                LoginManager.Instance.LogOut();
            }
            catch (Exception ex)
            {
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "SignoutFromFacebook";
                }
                Crashes.TrackError(ex, errorProperties);
            }

            try
            {
                // Builds a fresh GoogleApiClient used only for this sign-out, with options
                // requesting an ID token and email.
                GoogleSignInOptions gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                   .RequestIdToken("YOUR_GOOGLE_WEB_CLIENT_ID.apps.googleusercontent.com")
                   .RequestEmail()
                   .Build();
                Android.Gms.Common.Apis.GoogleApiClient googleAPIClient = new Android.Gms.Common.Apis.GoogleApiClient.Builder(this)
                    .AddApi(Auth.GOOGLE_SIGN_IN_API, gso)
                    .Build();
                Auth.GoogleSignInApi.SignOut(googleAPIClient);
            }
            catch (Exception ex)
            {
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "SignoutFromGoogle";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Finish removes this screen, so pressing back from the register screen does not return
        /// here.
        /// </summary>
        private void BtnLoginRegisterRegister_Click(object sender, System.EventArgs e)
        {
            StartActivity(typeof(ExpressRegisterActivity));
            this.Finish();
        }

        /// <summary>
        /// As with register, this screen is finished so it leaves the back stack.
        /// </summary>
        private void BtnLoginRegisterLogin_Click(object sender, System.EventArgs e)
        {
            StartActivity(typeof(ExpressLoginActivity));
            this.Finish();
        }

        /// <summary>
        /// Builds a dialog with a single cancel button whose handler disposes the builder. A
        /// failure while showing it is reported to Crashes and not rethrown, so callers inside
        /// catch blocks never get a second exception from here.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string quit = this.Resources.GetString(Resource.String.cancel);
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(quit, (senderAlert, args) =>
                {
                    alert.Dispose();
                });
                alert.Show();
            }
            catch (System.Exception ex)
            {
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ShowError";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        private void ShowProgressDialogue()
        {
            // Marked non-cancelable, so the back key and outside taps cannot close it; only
            // CloseProgressDialogue can.
            alert = new AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.ExpressProgress);
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }

        private void CloseProgressDialogue()
        {
            // Checking alert is enough because alert and alertDialog are always assigned and
            // cleared together.
            if (alert != null)
            {
                alertDialog.Dismiss();
                alertDialog = null;
                alert = null;
            }
        }
    }
}
