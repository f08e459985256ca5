/*
 * Collects a new driver's details and eight pictures, uploads the pictures to Firebase Storage and
 * writes one driver record to Firebase Realtime Database. The user first chooses e-mail or Google
 * sign-up on one panel. registerDriver then shows the form panel, and the save button validates
 * the fields and the picked pictures before register runs. register makes sure a Firebase user
 * exists, then starts eight independent uploads, and each upload's download-URL callback calls
 * RegisterDriver. RegisterDriver writes the record only once all eight Saved flags are true, so
 * whichever upload finishes last does the write. Picture picks and Google sign-in both return
 * through OnActivityResult, which tells them apart by request code.
 */
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using Java.Util;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;



namespace ExpressDriver.Activities
{
    /// <summary>
    /// The activity is not the launcher, and NoHistory is false, so it stays on the back stack when
    /// LoginActivity or MainActivity is started from here.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = false, Theme = "@style/ExpressTheme", NoHistory = false)]
    public class RegistrationActivity : AppCompatActivity
    {
        //widgets
        LinearLayout userRegisterLayout;
        /// <summary>
        /// uiLayout is the form panel with the text fields and picture buttons, and
        /// userRegisterLayout is the panel that offers the sign-up choice. registerDriver and
        /// SigninBackHomeBtn_Click switch between them so that only one is visible at a time.
        /// </summary>
        LinearLayout uiLayout;
        TextInputLayout fullNameText;
        TextInputLayout phoneText;
        TextInputLayout emailText;
        TextInputLayout passwordText;
        /// <summary>
        /// Bound to the view with id registorcarplanetext; registerDriver reads its text into
        /// carPlateNo on submit.
        /// </summary>
        TextInputLayout carPlateNoText;

        Button registerButton;
        /// <summary>
        /// saveSettingBtn submits the form. registerDriver disables it before calling register, and
        /// it is enabled again by any upload or account-creation failure, by register's catch, or
        /// after RegisterDriver writes the record.
        /// </summary>
        Button signinBackHomeBtn, loginWithGoogleButton, saveSettingBtn, driverImageUploadButton;
        ScrollView rootView;
        ImageView driverImagView;
        /// <summary>
        /// Holds the e-mail of the Google account from the moment OnActivityResult receives the
        /// sign-in result until the Firebase sign-in succeeds, when it is copied into the e-mail
        /// field.
        /// </summary>
        string googleEmil;
        /// <summary>
        /// Together with alertDialog, this holds the progress dialog. Both are non-null only while
        /// that dialog is open, and CloseProgressDialogue uses alert as its test.
        /// </summary>
        AlertDialog.Builder alert;
        AlertDialog alertDialog;
        /// <summary>
        /// The {0} slot receives the exception message, and the result is passed to ShowError as
        /// the dialog body.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// Each Firebase task has its own listener field. Every call puts a new listener there
        /// before adding its handlers, so an earlier call's handlers never run again.
        /// </summary>
        TaskCompletionListeners googleTaskCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners fetachEmailTaskCompletionListener = new TaskCompletionListeners();
        /// <summary>
        /// Used only for CreateUserWithEmailAndPassword in register. Its Successful handler starts
        /// the eight uploads.
        /// </summary>
        TaskCompletionListeners taskCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners siginWithEmailTaskCompletionListener = new TaskCompletionListeners();
        /// <summary>
        /// Each picture has a pair of listeners. The CompletionListener receives the PutFile
        /// outcome and also any failure of the download-URL request. The DownLoadUrlListener
        /// receives only the URL on success.
        /// </summary>
        TaskCompletionListeners driverImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverImageDownLoadUrlListener = new TaskCompletionListeners();
        TaskCompletionListeners driverIDCardFrontCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverIDCardFrontDownLoadUrlListener = new TaskCompletionListeners();
        TaskCompletionListeners driverIDCardBackCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverIDCardBackDownLoadUrlListener = new TaskCompletionListeners();
        TaskCompletionListeners driverLicenseCardFrontCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverLicenseCardFrontDownLoadUrlListener = new TaskCompletionListeners();
        TaskCompletionListeners driverLicenseCardBackCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverLicenseCardBackDownLoadUrlListener = new TaskCompletionListeners();
        TaskCompletionListeners carLicenseCardFrontCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carLicenseCardFrontDownLoadUrlListener = new TaskCompletionListeners();
        TaskCompletionListeners carLicenseCardBackCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carLicenseCardBackDownLoadUrlListener = new TaskCompletionListeners();
        TaskCompletionListeners carImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carImageDownLoadUrlListener = new TaskCompletionListeners();

        /// <summary>
        /// CheckSpecialPermission requests all four of these together, even when only one of them
        /// is missing.
        /// </summary>
        private readonly string[] permissionsGroup =
        {
            Android.Manifest.Permission.AccessCoarseLocation,
            Android.Manifest.Permission.AccessFineLocation,
            Android.Manifest.Permission.ReadExternalStorage,
            Android.Manifest.Permission.WriteExternalStorage
        };
        /// <summary>
        /// database, mAuth and currentUser are filled by SetupFireBase. The rest of the code reads
        /// the signed-in user through mAuth.CurrentUser each time, so a uid always reflects the
        /// latest sign-in.
        /// </summary>
        FirebaseDatabase database;
        FirebaseAuth mAuth;
        FirebaseUser currentUser;
        TextView clickToLogin;
        /// <summary>
        /// The codes 1000 to 1007 identify the eight pictures, one code each. ChooseImage sends a
        /// code with the picker intent, and OnActivityResult matches it to choose the URI field,
        /// preview and flag to update.
        /// </summary>
        const int PICK_IMAGE_REQUSET = 1000;
        const int DIDCARDFRONT_IMAGE_REQUSET = 1001;
        const int DIDCARDBACK_IMAGE_REQUSET = 1002;
        const int DLICENSECARDFRONT_IMAGE_REQUSET = 1003;
        const int DLICENSECARDBACK_IMAGE_REQUSET = 1004;
        const int CARLICENSECARDFRONT_IMAGE_REQUSET = 1005;
        const int CARLICENSECARDBACK_IMAGE_REQUSET = 1006;
        const int CAR_IMAGE_REQUSET = 1007;
        /// <summary>
        /// The request code for the Google sign-in intent. OnActivityResult accepts it only while
        /// sigininMethod is "Google".
        /// </summary>
        const int SIGNINWITHGOOGLE_REQUSET = 2000;
        ImageView driverIdCardFrontImagView, driverIdCardBackImagView, driverLicenseCardFrontImagView, driverLicenseCardBackImagView, carLicenseCardFrontImagView, carLicenseCardBackImagView, carImagView;
        Button driverIdCardFrontUploadButton, driverIdCardBackUploadButton, driverLicenseCardFrontUploadButton, driverLicenseCardBackUploadButton, carLicenseCardFrontUploadButton, carLicenseCardBackUploadButton, carImageUploadButton;

        //user inputs
        string sigininMethod = string.Empty;
        /// <summary>
        /// These inputs are copied from the text boxes only when the form is submitted.
        /// RegisterDriver reads them later, when the last upload finishes, so the record holds the
        /// values from the time of the submit.
        /// </summary>
        string fullname;
        string phone;
        string email;
        string password;
        string carPlateNo;
        /// <summary>
        /// An Uploaded flag becomes true once its picture is picked, decoded and shown in its
        /// preview; no upload has happened yet. Validation requires all eight, and no code here
        /// sets them back to false.
        /// </summary>
        bool driverImageUploaded;
        bool driverIdCardFrontImagUploaded;
        bool driverIdCardBackImagUploaded;
        bool driverLicenseCardFrontImagUploaded;
        bool driverLicenseCardBackImagUploaded;
        bool carLicenseCardFrontImagUploaded;
        bool carLicenseCardBackImagUploaded;
        bool carImageUploaded;


        /// <summary>
        /// A Saved flag becomes true when its picture has been stored and its download URL fetched.
        /// register resets all eight at each submit, and RegisterDriver acts only when every one is
        /// true.
        /// </summary>
        bool driverImageSaved;
        bool driverIdCardFrontImagSaved;
        bool driverIdCardBackImagSaved;
        bool driverLicenseCardFrontImagSaved;
        bool driverLicenseCardBackImagSaved;
        bool carLicenseCardFrontImagSaved;
        bool carLicenseCardBackImagSaved;
        bool carImageSaved;

        /// <summary>
        /// Each URL is filled by its picture's download-URL callback and written both into the
        /// database map and into the locally saved DriverModel.
        /// </summary>
        string driverImageDownLoadUrl;
        string driverIdCardFrontImagDownLoadUrl;
        string driverIdCardBackImagDownLoadUrl;
        string driverLicenseCardFrontImagDownLoadUrl;
        string driverLicenseCardBackImagDownLoadUrl;
        string carLicenseCardFrontImagDownLoadUrl;
        string carLicenseCardBackImagDownLoadUrl;
        string carImageDownLoadUrl;

        /// <summary>
        /// filePath holds the driver's own picture (request 1000) and is passed to
        /// UploadProfileImageToStore. Each of the other URIs belongs to the picture in its name.
        /// </summary>
        Android.Net.Uri filePath;
        Android.Net.Uri driverIdCardFrontImagFilePath;
        Android.Net.Uri driverIdCardBackImagFilePath;
        Android.Net.Uri driverLicenseCardFrontImagFilePath;
        Android.Net.Uri driverLicenseCardBackImagFilePath;
        Android.Net.Uri carLicenseCardFrontImagFilePath;
        Android.Net.Uri carLicenseCardBackImagFilePath;
        Android.Net.Uri carImageFilePath;


        /// <summary>
        /// Extra properties sent to App Center with some error reports. OnCreate adds ClassName,
        /// and the first of ShowProgressDialogue, CloseProgressDialogue or ShowError to fail adds
        /// MethodName.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();

        /// <summary>
        /// The layout must be set before ConnectViews, because FindViewById searches the inflated
        /// layout. SetupFireBase runs at the end, before any click handler can run, so mAuth and
        /// storageRef are ready for every callback.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The ContainsKey guard keeps Dictionary.Add from throwing on a duplicate key if
            // OnCreate runs again on the same instance.
            if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
            {
                errorProperties.Add("ClassName", "RegisterActivity");
            }

            // Set our view from the registration layout resource
            SetContentView(Resource.Layout.A_Registration);

            //Connect all views to code behind
            ConnectViews();

            //check and request neceassry permission
            CheckSpecialPermission();

            //Setup Firebase
            SetupFireBase();

        }

        /// <summary>
        /// Forwards the result to Xamarin.Essentials so that its own pending permission requests
        /// complete. Nothing here repeats the action that triggered the request, so the user has to
        /// tap the button again after granting.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Returns true only when read storage and both location permissions are granted, plus
        /// write storage below Android 11 (API 30). Otherwise it starts the request and returns
        /// false at once, before the user answers, so every caller stops and waits for the next
        /// tap.
        /// </summary>
        bool CheckSpecialPermission()
        {
            // Stays false on the request path, because RequestPermissions is asynchronous and its
            // answer arrives later in OnRequestPermissionsResult.
            bool hasPermissions = false;
            //See if you already have access to special permission if you do then no issue 
            //if you dont you need to get it
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted ||
                (Build.VERSION.SdkInt < BuildVersionCodes.R && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted) ||
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted)
            {

                // Check Permissions Now
                RequestPermissions(permissionsGroup, RequestID);

            }
            else
            {
                hasPermissions = true;
            }
            return hasPermissions;
        }


        /// <summary>
        /// Binds the views and wires every click handler, then sets up Google sign-in. Everything
        /// runs in one try, so an exception part way leaves all later fields null and their buttons
        /// without handlers.
        /// </summary>
        private void ConnectViews()
        {
            try
            {
                // uiLayout and userRegisterLayout are the two panels toggled by registerDriver and
                // SigninBackHomeBtn_Click.
                userRegisterLayout = FindViewById<LinearLayout>(Resource.Id.userRegisterLayout);
                uiLayout = FindViewById<LinearLayout>(Resource.Id.uiLayout);
                fullNameText = FindViewById<TextInputLayout>(Resource.Id.fullNameText);
                phoneText = FindViewById<TextInputLayout>(Resource.Id.phoneText);
                emailText = FindViewById<TextInputLayout>(Resource.Id.emailText);
                passwordText = FindViewById<TextInputLayout>(Resource.Id.passwordText);
                carPlateNoText = FindViewById<TextInputLayout>(Resource.Id.registorcarplanetext);
                rootView = FindViewById<ScrollView>(Resource.Id.rootView);
                registerButton = FindViewById<Button>(Resource.Id.register);
                signinBackHomeBtn = FindViewById<Button>(Resource.Id.signinBackHomeBtn);
                // The back button only swaps the panels and keeps all entered data and picked
                // pictures.
                signinBackHomeBtn.Click += SigninBackHomeBtn_Click;
                saveSettingBtn = FindViewById<Button>(Resource.Id.saveSettingBtn);
                // The save button is the only path to validation and upload.
                saveSettingBtn.Click += SaveSettingBtn_Click;
                clickToLogin = FindViewById<TextView>(Resource.Id.clickToLogin);
                driverImageUploadButton = FindViewById<Button>(Resource.Id.driverImageUploadButton);
                driverImagView = FindViewById<ImageView>(Resource.Id.driverImagView);
                // The register button picks e-mail sign-up, and its handler sets sigininMethod
                // before showing the form.
                registerButton.Click += RegisterButton_Click;
                registerButton.Enabled = true;
                clickToLogin.Click += clickToLogin_Click;
                // The driver's own picture uses request 1000; the preview is driverImagView.
                driverImageUploadButton.Click += DriverImageUploadButton_Click;


                // Each of the seven remaining pictures follows the same pattern: an ImageView that
                // shows the chosen picture and a button whose handler passes that picture's
                // request code to ChooseImage.
                driverIdCardFrontImagView = FindViewById<ImageView>(Resource.Id.driverIdCardFrontImagView);
                driverIdCardFrontUploadButton = FindViewById<Button>(Resource.Id.driverIdCardFrontUploadButton);
                driverIdCardFrontUploadButton.Click += DriverIdCardFrontUploadButton_Click;

                driverIdCardBackImagView = FindViewById<ImageView>(Resource.Id.driverIdCardBackImagView);
                driverIdCardBackUploadButton = FindViewById<Button>(Resource.Id.driverIdCardBackUploadButton);
                driverIdCardBackUploadButton.Click += DriverIdCardBackUploadButton_Click;

                driverLicenseCardFrontImagView = FindViewById<ImageView>(Resource.Id.driverLicenseCardFrontImagView);
                driverLicenseCardFrontUploadButton = FindViewById<Button>(Resource.Id.driverLicenseCardFrontUploadButton);
                driverLicenseCardFrontUploadButton.Click += DriverLicenseCardFrontUploadButton_Click;

                driverLicenseCardBackImagView = FindViewById<ImageView>(Resource.Id.driverLicenseCardBackImagView);
                driverLicenseCardBackUploadButton = FindViewById<Button>(Resource.Id.driverLicenseCardBackUploadButton);
                driverLicenseCardBackUploadButton.Click += DriverLicenseCardBackUploadButton_Click;

                carLicenseCardFrontImagView = FindViewById<ImageView>(Resource.Id.carLicenseCardFrontImagView);
                carLicenseCardFrontUploadButton = FindViewById<Button>(Resource.Id.carLicenseCardFrontUploadButton);
                carLicenseCardFrontUploadButton.Click += CarLicenseCardFrontUploadButton_Click;

                carLicenseCardBackImagView = FindViewById<ImageView>(Resource.Id.carLicenseCardBackImagView);
                carLicenseCardBackUploadButton = FindViewById<Button>(Resource.Id.carLicenseCardBackUploadButton);
                carLicenseCardBackUploadButton.Click += CarLicenseCardBackUploadButton_Click;

                carImagView = FindViewById<ImageView>(Resource.Id.carImagView);
                carImageUploadButton = FindViewById<Button>(Resource.Id.carImageUploadButton);
                carImageUploadButton.Click += CarImageUploadButton_Click;


                // The Google button starts the second sign-up path.
                loginWithGoogleButton = FindViewById<Button>(Resource.Id.loginWithGoogleButton);
                loginWithGoogleButton.Click += LoginWithGoogleButton_Click;


                // The ID token request is needed because LoginWithFirebase builds its Firebase
                // credential from account.IdToken. The e-mail request is what supplies
                // account.Email for googleEmil.
                gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                    .RequestIdToken("YOUR_WEB_CLIENT_ID.apps.googleusercontent.com")
                .RequestEmail()
                .Build();
                // The client is built with the Google sign-in API and connected here, so that
                // GetSignInIntent can use it when the Google button is tapped.
                googleApiClient = new GoogleApiClient.Builder(this)
                        .AddApi(Auth.GOOGLE_SIGN_IN_API, gso)
                                .Build();
                googleApiClient.Connect();

            }
            catch (Exception ex)
            {
                // Any binding or sign-in setup failure is shown to the user and also reported to
                // App Center.
                ShowError("ConnectViews", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Chooses the validation mode from the sign-up path. E-mail sign-up validates the password
        /// and may create an account; any other value, as set by the Google path, skips both.
        /// </summary>
        private void SaveSettingBtn_Click(object sender, EventArgs e)
        {
            bool enabled = false;
            // string.Compare with ignoreCase true returns 0 for a case-insensitive match, so
            // "Email" would also count.
            if (string.Compare(sigininMethod, "email", true) == 0)
            {
                enabled = true;
            }
            // submitForm is true, so registerDriver validates the form and, if everything passes,
            // calls register.
            registerDriver(enabled, true);
        }


        /// <summary>
        /// Starts Google sign-up. The result comes back in OnActivityResult under
        /// SIGNINWITHGOOGLE_REQUSET.
        /// </summary>
        private void LoginWithGoogleButton_Click(object sender, EventArgs e)
        {
            try
            {
                // If a permission request was just shown, the tap is dropped and the sign-in does
                // not start.
                if (!CheckSpecialPermission())
                {
                    return;
                }
                // OnActivityResult compares this value with "google" ignoring case, so the Google
                // result block accepts it.
                sigininMethod = "Google";
                // The progress dialog stays open until OnGoogleAuhFailed,
                // TaskCompletionListener_OnGoogleSignInSuccess or TaskCompletionListener_Failure
                // closes it.
                ShowProgressDialogue();
                var signInIntent = Auth.GoogleSignInApi.GetSignInIntent(googleApiClient);
                StartActivityForResult(signInIntent, SIGNINWITHGOOGLE_REQUSET);
            }
            catch (Exception ex)
            {

                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Exchanges the Google account's ID token for a Firebase credential and signs in with it.
        /// The null argument is the access token, which this credential does not use.
        /// </summary>
        void LoginWithFirebase(GoogleSignInAccount account)
        {
            try
            {
                AuthCredential credential = GoogleAuthProvider.GetCredential(account.IdToken, null);
                // A fresh listener ensures that handlers from an earlier sign-in attempt are not
                // on the object that receives this result.
                googleTaskCompletionListener = new TaskCompletionListeners();
                googleTaskCompletionListener.Successful += TaskCompletionListener_OnGoogleSignInSuccess;
                googleTaskCompletionListener.Failure += TaskCompletionListener_Failure;
                // Success leads to TaskCompletionListener_OnGoogleSignInSuccess and failure to
                // TaskCompletionListener_Failure.
                mAuth.SignInWithCredential(credential).AddOnSuccessListener(googleTaskCompletionListener).AddOnFailureListener(googleTaskCompletionListener);
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs after the Firebase sign-in with the Google credential. It fills the name from the
        /// Firebase user and the e-mail from googleEmil, then calls registerDriver(false). That
        /// shows the form with name and e-mail locked and the password hidden, without validating.
        /// </summary>
        void TaskCompletionListener_OnGoogleSignInSuccess(object sender, EventArgs e)
        {
            CloseProgressDialogue();
            try
            {
                // The form is filled only when the listener carries a non-null success result.
                if (sender != null && sender is TaskCompletionListeners && (sender as TaskCompletionListeners).successResult != null)
                {
                    // The chained assignment sets both the text box and the fullname field to the
                    // Firebase display name.
                    fullname = fullNameText.EditText.Text = mAuth.CurrentUser.DisplayName;
                    email = emailText.EditText.Text = googleEmil;
                    // The password stays hidden and unchecked, and sigininMethod remains "Google"
                    // for the later save.
                    registerDriver(false);
                }

            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The failure handler for the Google-to-Firebase sign-in. It starts with the generic
        /// resource message and replaces it with the Firebase exception's message when one is
        /// present.
        /// </summary>
        void TaskCompletionListener_Failure(object sender, EventArgs e)
        {
            string error = Resources.GetString(Resource.String.unexceptederrmessage);
            try
            {
                CloseProgressDialogue();
                if (sender != null && sender is TaskCompletionListeners && (sender as TaskCompletionListeners).failureException != null)
                {
                    error = (sender as TaskCompletionListeners).failureException.Message;
                }
                // The snackbar is attached to rootView, the form's ScrollView.
                Snackbar.Make(rootView, error, Snackbar.LengthShort).Show();
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }




        /// <summary>
        /// Returns to the sign-up choice panel. Fields, flags and picked URIs are left as they are,
        /// so returning to the form shows the earlier input.
        /// </summary>
        private void SigninBackHomeBtn_Click(object sender, EventArgs e)
        {
            uiLayout.Visibility = ViewStates.Gone;
            userRegisterLayout.Visibility = ViewStates.Visible;
        }



        /// <summary>
        /// Each upload button hands its picture's request code to ChooseImage, and OnActivityResult
        /// does the rest. The next seven handlers differ only in the code they pass.
        /// </summary>
        private void CarImageUploadButton_Click(object sender, EventArgs e)
        {
            ChooseImage(CAR_IMAGE_REQUSET);
        }

        private void CarLicenseCardFrontUploadButton_Click(object sender, EventArgs e)
        {
            ChooseImage(CARLICENSECARDFRONT_IMAGE_REQUSET);
        }

        private void CarLicenseCardBackUploadButton_Click(object sender, EventArgs e)
        {
            ChooseImage(CARLICENSECARDBACK_IMAGE_REQUSET);
        }

        private void DriverIdCardFrontUploadButton_Click(object sender, EventArgs e)
        {
            ChooseImage(DIDCARDFRONT_IMAGE_REQUSET);
        }

        private void DriverIdCardBackUploadButton_Click(object sender, EventArgs e)
        {
            ChooseImage(DIDCARDBACK_IMAGE_REQUSET);
        }
        private void DriverLicenseCardFrontUploadButton_Click(object sender, EventArgs e)
        {
            ChooseImage(DLICENSECARDFRONT_IMAGE_REQUSET);
        }

        private void DriverLicenseCardBackUploadButton_Click(object sender, EventArgs e)
        {
            ChooseImage(DLICENSECARDBACK_IMAGE_REQUSET);
        }

        private void DriverImageUploadButton_Click(object sender, EventArgs e)
        {
            ChooseImage(PICK_IMAGE_REQUSET);
        }

        /// <summary>
        /// Opens a picker for one picture. requestId comes back unchanged in OnActivityResult and
        /// decides which picture the chosen file belongs to.
        /// </summary>
        void ChooseImage(int requestId)
        {
            try
            {
                // If the storage and location permissions are not yet granted, the request is
                // shown and the pick is skipped until the user taps again.
                if (!CheckSpecialPermission())
                {
                    return;
                }
                Intent intent = new Intent();
                // The MIME filter limits the picker to images of any subtype. ActionGetContent
                // returns a content URI instead of a file path.
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                // The chooser wrapper lets the user pick which installed app supplies the picture.
                StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), requestId);

            }
            catch (Exception ex)
            {
                ShowError("Choose Image", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens LoginActivity on top of this activity, which stays on the back stack.
        /// </summary>
        private void clickToLogin_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(LoginActivity));
        }

        /// <summary>
        /// true for e-mail sign-up and false for Google. With false, name and e-mail are locked
        /// because they come from the Google account, and the password field is hidden and
        /// disabled. The phone and car plate fields are never changed here.
        /// </summary>
        void EnableEmailRegisterUI(bool enabled)
        {
            fullNameText.Enabled = enabled;
            emailText.Enabled = enabled;
            passwordText.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;
            passwordText.Enabled = enabled;
        }

        /// <summary>
        /// Starts e-mail sign-up. submitForm is left false, so the form panel is only shown,
        /// unlocked, with no validation.
        /// </summary>
        private void RegisterButton_Click(object sender, EventArgs e)
        {
            sigininMethod = "email";
            registerDriver(true);
        }

        /// <summary>
        /// Always shows the form panel and sets the field lock. Only when submitForm is true does
        /// it read the inputs, run the checks in a fixed order, and stop at the first failure with
        /// a snackbar. If all checks pass, it disables the save button and calls register.
        /// </summary>
        void registerDriver(bool enabled, bool submitForm = false)
        {
            try
            {
                uiLayout.Visibility = ViewStates.Visible;
                userRegisterLayout.Visibility = ViewStates.Gone;
                EnableEmailRegisterUI(enabled);
                if (submitForm)
                {
                    // The text is read now, so RegisterDriver later writes what was in the boxes
                    // at this moment.
                    fullname = fullNameText.EditText.Text;
                    phone = phoneText.EditText.Text;
                    email = emailText.EditText.Text;
                    // On the Google path the password is not read, and the password field keeps
                    // any earlier value.
                    if (enabled)
                    {
                        password = passwordText.EditText.Text;
                    }
                    carPlateNo = carPlateNoText.EditText.Text;



                    // Example: "Al" has length 2 and fails, while "Ali" passes. Only the length is
                    // checked.
                    if (fullname.Length < 3)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.fullNamemessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    // Only the length is checked, so any nine characters pass. Example: "12345678"
                    // has 8 characters and is rejected.
                    if (phone.Length < 9)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.phonemessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    // The only e-mail check is that the text contains an '@'.
                    if (!email.Contains("@"))
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.emailmessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    // The enabled test comes first, so on the Google path the password is never
                    // read.
                    if (enabled && password.Length < 8)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.passwordmessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    // This check shows the carplanolabel resource as its message.
                    if (carPlateNo.Length < 3)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.carplanolabel), Snackbar.LengthShort).Show();
                        return;
                    }
                    // The eight picture checks run in a fixed order, and only the first missing
                    // picture is reported. They test whether a picture was picked, not whether
                    // anything has been stored yet.
                    if (!driverImageUploaded)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.driverimageerrormessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    if (!driverIdCardFrontImagUploaded)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.driveidcardfrontimgmessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    if (!driverIdCardBackImagUploaded)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.driveidcardbackimgmessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    if (!driverLicenseCardFrontImagUploaded)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.driveLicensecardfrontimgmessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    if (!driverLicenseCardBackImagUploaded)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.driveLicensecardbackimgmessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    if (!carLicenseCardFrontImagUploaded)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.carlicencefrontephotomessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    if (!carLicenseCardBackImagUploaded)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.carlicencebackphotomessage), Snackbar.LengthShort).Show();
                        return;
                    }
                    if (!carImageUploaded)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.carphotomessage), Snackbar.LengthShort).Show();
                        return;
                    }

                    // The button stays disabled until the account creation or an upload fails, or
                    // until RegisterDriver writes the record.
                    if (saveSettingBtn.Enabled)
                    {
                        saveSettingBtn.Enabled = false;
                    }
                    register();
                }

            }
            catch (Exception ex)
            {
                // The catch closes the progress dialog, which does nothing when none is open,
                // before showing the error.
                CloseProgressDialogue();
                ShowError("Register", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Creates or reuses the account before any upload, because every storage path and the
        /// database key are built from mAuth.CurrentUser.Uid. E-mail sign-up has no Firebase user
        /// yet, so uploads wait for CreateUserWithEmailAndPassword to succeed. Google sign-up is
        /// already signed in by LoginWithFirebase, and a resubmit after a failed upload keeps the
        /// e-mail account made before, so their uploads start at once. Every submit uploads all
        /// eight pictures afresh.
        /// </summary>
        private void register()
        {
            // The generic fallback message. The Failure handler below replaces it with the
            // Firebase exception's message when there is one.
            string error = Resources.GetString(Resource.String.unexceptederrmessage);
            try
            {
                // Resetting the flags makes RegisterDriver wait for all eight uploads of this
                // submit, rather than counting pictures saved by an earlier submit. The URL fields
                // are not cleared but are overwritten as each new upload finishes.
                driverImageSaved = driverIdCardFrontImagSaved = driverIdCardBackImagSaved = driverLicenseCardFrontImagSaved = driverLicenseCardBackImagSaved = carLicenseCardFrontImagSaved = carLicenseCardBackImagSaved = carImageSaved = false;
                // Creation runs on the e-mail path when there is no current user or when the
                // signed-in user's e-mail differs from the entered one. With no user, the ?. gives
                // null, and null compares unequal to any non-empty e-mail. Two addresses that
                // differ only in letter case count as equal, so no new account is created.
                if (string.Compare(sigininMethod, "email", true) == 0 && string.Compare(mAuth.CurrentUser?.Email, email, true) != 0)
                {
                    // A fresh listener replaces the earlier one, so a resubmit does not run the
                    // handlers of a previous attempt.
                    taskCompletionListener = new TaskCompletionListeners();
                    // The activity overloads scope both listeners to this activity's lifecycle, as
                    // Play Services task listeners do.
                    mAuth.CreateUserWithEmailAndPassword(email, password)
                       .AddOnSuccessListener(this, taskCompletionListener)
                       .AddOnFailureListener(this, taskCompletionListener);
                    // On success mAuth.CurrentUser is the new account, so every storage path built
                    // by the uploads uses its uid.
                    taskCompletionListener.Successful += (o, e) =>
                    {
                        CloseProgressDialogue(); UploadProfileImageToStore(filePath);
                        UploadDriverIDCardFrontImageToStore(driverIdCardFrontImagFilePath);
                        UploadDriverIDCardBackImageToStore(driverIdCardBackImagFilePath);
                        UploadDriverLicenseCardFrontImageToStore(driverLicenseCardFrontImagFilePath);
                        UploadDriverLicenseCardBackImageToStore(driverLicenseCardBackImagFilePath);
                        UploadCarLicenseCardFrontImageToStore(carLicenseCardFrontImagFilePath);
                        UploadCarLicenseCardBackImageToStore(carLicenseCardBackImagFilePath);
                        UploadCarImageToStore(carImageFilePath);
                    };
                    // On failure, for example an e-mail already in use or a rejected password, the
                    // message is shown and saving is enabled again. No upload has been started.
                    taskCompletionListener.Failure += (w, r) =>
                    {
                        CloseProgressDialogue();
                        if (w != null && w is TaskCompletionListeners && (w as TaskCompletionListeners).failureException != null)
                        {
                            error = (w as TaskCompletionListeners).failureException.Message;
                        }
                        Snackbar.Make(rootView, error, Snackbar.LengthShort).Show();
                        // The save button was disabled by registerDriver, so enabling it here lets
                        // the user correct the input and resubmit.
                        if (!saveSettingBtn.Enabled)
                        {
                            saveSettingBtn.Enabled = true;
                        }
                    };
                    // The return keeps the uploads from starting before an account exists, since
                    // they read mAuth.CurrentUser.Uid.
                    return;
                }
                // Google path, or an e-mail account already made: the user is signed in, so uploads
                // start immediately.
                CloseProgressDialogue();
                // The eight uploads start together and finish in any order. Each one's success
                // ends in RegisterDriver.
                UploadProfileImageToStore(filePath);
                UploadDriverIDCardFrontImageToStore(driverIdCardFrontImagFilePath);
                UploadDriverIDCardBackImageToStore(driverIdCardBackImagFilePath);
                UploadDriverLicenseCardFrontImageToStore(driverLicenseCardFrontImagFilePath);
                UploadDriverLicenseCardBackImageToStore(driverLicenseCardBackImagFilePath);
                UploadCarLicenseCardFrontImageToStore(carLicenseCardFrontImagFilePath);
                UploadCarLicenseCardBackImageToStore(carLicenseCardBackImagFilePath);
                UploadCarImageToStore(carImageFilePath);

            }
            catch (Exception ex)
            {
                // If starting the account creation or the uploads throws, the dialog is closed,
                // the error is shown and reported, and the save button works again.
                CloseProgressDialogue();
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
                saveSettingBtn.Enabled = true;
            }
        }

        /// <summary>
        /// Must run before any click handler reaches register or an upload, because those use
        /// mAuth, database and storageRef.
        /// </summary>
        private void SetupFireBase()
        {
            database = AppDataHelper.GetDatabase();
            mAuth = AppDataHelper.GetFirebaseAuth();
            currentUser = AppDataHelper.GetCurrentUser();
            // storageRef is the bucket root. Each upload builds its path under it as
            // <uid>/images/<kind>/<GUID>.
            storage = FirebaseStorage.Instance;
            storageRef = storage.GetReferenceFromUrl("gs://driver-console.example");
        }


        /// <summary>
        /// Shows a progress dialog that cannot be dismissed by tapping outside or pressing back. In
        /// this activity only the Google button opens it.
        /// </summary>
        void ShowProgressDialogue()
        {
            try
            {
                // The builder and the shown dialog are both kept in fields, so that
                // CloseProgressDialogue can find and dismiss the dialog.
                alert = new AlertDialog.Builder(this);
                alert.SetView(Resource.Layout.progress_bar_layout);
                alert.SetCancelable(false);
                // Show returns the AlertDialog instance, which is the object CloseProgressDialogue
                // dismisses.
                alertDialog = alert.Show();
            }
            catch (Exception ex)
            {
                //logging the error here
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    // A failure while opening the dialog is only reported to App Center, so the
                    // flow goes on without a progress indicator.
                    errorProperties.Add("MethodName", "ShowProgressDialogue");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Dismisses the progress dialog if one is open. Clearing both fields makes a second call
        /// do nothing, which is why many handlers can call it without checking first.
        /// </summary>
        void CloseProgressDialogue()
        {
            try
            {
                // alert stands for "a dialog is open". When it is null, for example on the e-mail
                // path where no dialog was opened, nothing happens.
                if (alert != null)
                {
                    alertDialog.Dismiss();
                    alertDialog = null;
                    alert = null;
                }
            }
            catch (Exception ex)
            {
                //logging error here
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "CloseProgressDialogue");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        /// <summary>
        /// Request code for RequestPermissions; its answer arrives in OnRequestPermissionsResult,
        /// not in OnActivityResult.
        /// </summary>
        const int RequestID = 0;




        /// <summary>
        /// Routes results by request code. The eight picture blocks each return after handling, and
        /// the Google block comes last. A cancelled pick, or one without data, matches no picture
        /// block and leaves that picture's fields unchanged.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Example: request 1000 with an Ok result and a content URI stores the URI in
                // filePath, shows the decoded picture in driverImagView and sets
                // driverImageUploaded.
                if (requestCode == PICK_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    // The URI is stored before decoding. The Uploaded flag that validation checks
                    // is set only after a successful decode and display.
                    filePath = data.Data;
                    try
                    {
                        // GetBitmap decodes the whole image through the ContentResolver. An
                        // IOException is only written to the console and leaves the flag at its
                        // earlier value.
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, filePath);
                        driverImagView.SetImageBitmap(bitmap);
                        driverImageUploaded = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        System.Console.WriteLine(e);
                    }
                    return;
                }

                // ID card front (1001): its URI later goes to UploadDriverIDCardFrontImageToStore.
                if (requestCode == DIDCARDFRONT_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverIdCardFrontImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, driverIdCardFrontImagFilePath);
                        driverIdCardFrontImagView.SetImageBitmap(bitmap);
                        driverIdCardFrontImagUploaded = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        System.Console.WriteLine(e);
                    }
                    return;
                }

                // ID card back (1002): its URI later goes to UploadDriverIDCardBackImageToStore.
                if (requestCode == DIDCARDBACK_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverIdCardBackImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, driverIdCardBackImagFilePath);
                        driverIdCardBackImagView.SetImageBitmap(bitmap);
                        driverIdCardBackImagUploaded = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        System.Console.WriteLine(e);
                    }
                    return;
                }

                // Driver license front (1003): its URI later goes to
                // UploadDriverLicenseCardFrontImageToStore.
                if (requestCode == DLICENSECARDFRONT_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverLicenseCardFrontImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, driverLicenseCardFrontImagFilePath);
                        driverLicenseCardFrontImagView.SetImageBitmap(bitmap);
                        driverLicenseCardFrontImagUploaded = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        System.Console.WriteLine(e);
                    }
                    return;
                }

                // Driver license back (1004): its URI later goes to
                // UploadDriverLicenseCardBackImageToStore.
                if (requestCode == DLICENSECARDBACK_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverLicenseCardBackImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, driverLicenseCardBackImagFilePath);
                        driverLicenseCardBackImagView.SetImageBitmap(bitmap);
                        driverLicenseCardBackImagUploaded = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        System.Console.WriteLine(e);
                    }
                    return;
                }

                // Car license front (1005): its URI later goes to
                // UploadCarLicenseCardFrontImageToStore.
                if (requestCode == CARLICENSECARDFRONT_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    carLicenseCardFrontImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, carLicenseCardFrontImagFilePath);
                        carLicenseCardFrontImagView.SetImageBitmap(bitmap);
                        carLicenseCardFrontImagUploaded = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        System.Console.WriteLine(e);
                    }
                    return;
                }

                // Car license back (1006): its URI later goes to
                // UploadCarLicenseCardBackImageToStore.
                if (requestCode == CARLICENSECARDBACK_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    carLicenseCardBackImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, carLicenseCardBackImagFilePath);
                        carLicenseCardBackImagView.SetImageBitmap(bitmap);
                        carLicenseCardBackImagUploaded = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        System.Console.WriteLine(e);
                    }
                    return;
                }

                // Car picture (1007): its URI later goes to UploadCarImageToStore.
                if (requestCode == CAR_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    carImageFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, carImageFilePath);
                        carImagView.SetImageBitmap(bitmap);
                        carImageUploaded = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        System.Console.WriteLine(e);
                    }
                    return;
                }





                // The Google result is accepted only while sigininMethod is Google. resultCode is
                // not checked here; result.IsSuccess decides.
                if (string.Compare(sigininMethod, "google", true) == 0 && requestCode == SIGNINWITHGOOGLE_REQUSET)
                {
                    // Turns the returned intent into a sign-in result that carries either the
                    // account or a failure status.
                    GoogleSignInResult result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                    if (result.IsSuccess)
                    {
                        var account = result.SignInAccount;
                        if (account != null)
                        {
                            // The e-mail is kept for the form, where
                            // TaskCompletionListener_OnGoogleSignInSuccess copies it into the
                            // e-mail field.
                            googleEmil = account.Email;
                        }
                        // The Google sign-in alone gives no Firebase user; this signs in to
                        // Firebase so that later code can use mAuth.CurrentUser.Uid.
                        LoginWithFirebase(account);
                    }
                    else
                    {
                        // Any unsuccessful result, including the user backing out of the account
                        // picker, closes the progress dialog and shows the cancellation message.
                        OnGoogleAuhFailed();
                    }
                    return;
                }

            }
            catch (Exception ex)
            {
                //logging the error here
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// All eight upload methods follow this pattern. The file goes to
        /// &lt;uid&gt;/images/&lt;kind&gt;/&lt;new GUID&gt;, so each call creates a new object and
        /// never overwrites an earlier one. When PutFile succeeds the download URL is requested.
        /// When the URL arrives, the Saved flag and URL field are set and RegisterDriver is called.
        /// A failed PutFile or download-URL request shows a snackbar and enables the save button
        /// again.
        /// </summary>
        public void UploadProfileImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                // The uid is read when the upload starts, so a Firebase user must already be
                // signed in; register makes sure of this on both paths.
                StorageReference storagetRef = storageRef.Child(mAuth.CurrentUser.Uid);
                // Example path: <uid>/images/ProfileImage/<new GUID>. The storage root comes from
                // storageRef, set in SetupFireBase.
                StorageReference imageRef = storagetRef.Child("images/ProfileImage/" + Guid.NewGuid().ToString());
                driverImageCompletionListener = new TaskCompletionListeners();
                driverImageDownLoadUrlListener = new TaskCompletionListeners();
                // PutFile reads the picture through the content URI that the picker returned.
                imageRef.PutFile(filePath).AddOnFailureListener(driverImageCompletionListener).AddOnSuccessListener(driverImageCompletionListener);

                driverImageCompletionListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners)
                    {
                        // A failed URL request is sent to the completion listener, so it shows the
                        // same upload-error snackbar and enables saving again.
                        imageRef.GetDownloadUrl().AddOnSuccessListener(driverImageDownLoadUrlListener).AddOnFailureListener(driverImageCompletionListener);
                    }
                };


                driverImageCompletionListener.Failure += (w, r) =>
                {
                    // The message names the driver picture, so the user can tell which of the
                    // eight uploads failed.
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.driverimageuploaderrormessage), Snackbar.LengthShort).Show();
                    saveSettingBtn.Enabled = true;
                };

                driverImageDownLoadUrlListener.Successful += (o, e) =>
                {
                    // A missing result is ignored, and then this picture's Saved flag never
                    // becomes true for this submit.
                    if (o != null && o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        driverImageSaved = true;
                        // Convert.ToString turns the returned URI object into the URL text stored
                        // in the record.
                        driverImageDownLoadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.driverimageuploadedmessage), Snackbar.LengthShort).Show();
                        // RegisterDriver does nothing until all eight Saved flags are true, so
                        // only the last finishing upload writes the record.
                        RegisterDriver();
                    }
                };


            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same steps as UploadProfileImageToStore, for the ID card front. It stores under
        /// DriverIdCardFront and fills driverIdCardFrontImagSaved and its URL.
        /// </summary>
        public void UploadDriverIDCardFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                StorageReference storagetRef = storageRef.Child(mAuth.CurrentUser.Uid);
                StorageReference imageRef = storagetRef.Child("images/DriverIdCardFront/" + Guid.NewGuid().ToString());
                driverIDCardFrontCompletionListener = new TaskCompletionListeners();
                driverIDCardFrontDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath).AddOnFailureListener(driverIDCardFrontCompletionListener).AddOnSuccessListener(driverIDCardFrontCompletionListener);

                driverIDCardFrontCompletionListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners)
                    {
                        // A URL failure reaches the completion listener's Failure handler and
                        // shows the ID-card-front error.
                        imageRef.GetDownloadUrl().AddOnSuccessListener(driverIDCardFrontDownLoadUrlListener).AddOnFailureListener(driverIDCardFrontCompletionListener);
                    }
                };


                driverIDCardFrontCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.driveidcardfrontimageuploaderrormessage), Snackbar.LengthShort).Show();
                    saveSettingBtn.Enabled = true;
                };

                driverIDCardFrontDownLoadUrlListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        // This sets one of the eight flags that RegisterDriver checks before
                        // writing.
                        driverIdCardFrontImagSaved = true;
                        driverIdCardFrontImagDownLoadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.driveidcardfrontimageuploadedmessage), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same steps for the ID card back, stored under DriverIdCardBack. It fills
        /// driverIdCardBackImagSaved and driverIdCardBackImagDownLoadUrl.
        /// </summary>
        public void UploadDriverIDCardBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                StorageReference storagetRef = storageRef.Child(mAuth.CurrentUser.Uid);
                StorageReference imageRef = storagetRef.Child("images/DriverIdCardBack/" + Guid.NewGuid().ToString());
                driverIDCardBackCompletionListener = new TaskCompletionListeners();
                driverIDCardBackDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath).AddOnFailureListener(driverIDCardBackCompletionListener).AddOnSuccessListener(driverIDCardBackCompletionListener);

                driverIDCardBackCompletionListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(driverIDCardBackDownLoadUrlListener).AddOnFailureListener(driverIDCardBackCompletionListener);
                    }
                };


                driverIDCardBackCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.driveidcardbackimageuploaderrormessage), Snackbar.LengthShort).Show();
                    // Enabling saving here lets the user resubmit. The resubmit resets all flags
                    // and uploads all eight pictures again.
                    saveSettingBtn.Enabled = true;
                };

                driverIDCardBackDownLoadUrlListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        driverIdCardBackImagSaved = true;
                        driverIdCardBackImagDownLoadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.driveidcardbackimageuploadedmessage), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same steps for the driver license front, stored under DriverLicenseCardFront. It fills
        /// driverLicenseCardFrontImagSaved and its URL.
        /// </summary>
        public void UploadDriverLicenseCardFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                StorageReference storagetRef = storageRef.Child(mAuth.CurrentUser.Uid);
                StorageReference imageRef = storagetRef.Child("images/DriverLicenseCardFront/" + Guid.NewGuid().ToString());
                driverLicenseCardFrontCompletionListener = new TaskCompletionListeners();
                driverLicenseCardFrontDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath).AddOnFailureListener(driverLicenseCardFrontCompletionListener).AddOnSuccessListener(driverLicenseCardFrontCompletionListener);

                driverLicenseCardFrontCompletionListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(driverLicenseCardFrontDownLoadUrlListener).AddOnFailureListener(driverLicenseCardFrontCompletionListener);
                    }
                };


                driverLicenseCardFrontCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.driveLicenseCardfrontimageuploaderrormessage), Snackbar.LengthShort).Show();
                    saveSettingBtn.Enabled = true;
                };

                driverLicenseCardFrontDownLoadUrlListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        driverLicenseCardFrontImagSaved = true;
                        driverLicenseCardFrontImagDownLoadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.driveLicenseCardfrontimageuploadedmessage), Snackbar.LengthShort).Show();
                        // Called on every URL success; it writes only once the other seven flags
                        // are set too.
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same steps for the driver license back, stored under DriverLicenseCardBack. It fills
        /// driverLicenseCardBackImagSaved and its URL.
        /// </summary>
        public void UploadDriverLicenseCardBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                StorageReference storagetRef = storageRef.Child(mAuth.CurrentUser.Uid);
                StorageReference imageRef = storagetRef.Child("images/DriverLicenseCardBack/" + Guid.NewGuid().ToString());
                driverLicenseCardBackCompletionListener = new TaskCompletionListeners();
                driverLicenseCardBackDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath).AddOnFailureListener(driverLicenseCardBackCompletionListener).AddOnSuccessListener(driverLicenseCardBackCompletionListener);

                driverLicenseCardBackCompletionListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(driverLicenseCardBackDownLoadUrlListener).AddOnFailureListener(driverLicenseCardBackCompletionListener);
                    }
                };


                driverLicenseCardBackCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.driveLicenseCardbackimageuploaderrormessage), Snackbar.LengthShort).Show();
                    saveSettingBtn.Enabled = true;
                };

                driverLicenseCardBackDownLoadUrlListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        driverLicenseCardBackImagSaved = true;
                        driverLicenseCardBackImagDownLoadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.driveLicenseCardbackimageuploadedmessage), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same steps for the car license front, stored under CarLicenseCardFront. It fills
        /// carLicenseCardFrontImagSaved and its URL.
        /// </summary>
        public void UploadCarLicenseCardFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                StorageReference storagetRef = storageRef.Child(mAuth.CurrentUser.Uid);
                StorageReference imageRef = storagetRef.Child("images/CarLicenseCardFront/" + Guid.NewGuid().ToString());
                carLicenseCardFrontCompletionListener = new TaskCompletionListeners();
                carLicenseCardFrontDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath).AddOnFailureListener(carLicenseCardFrontCompletionListener).AddOnSuccessListener(carLicenseCardFrontCompletionListener);

                carLicenseCardFrontCompletionListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(carLicenseCardFrontDownLoadUrlListener).AddOnFailureListener(carLicenseCardFrontCompletionListener);
                    }
                };


                carLicenseCardFrontCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.carLicenceCardfrontimageuploaderrormessage), Snackbar.LengthShort).Show();
                    saveSettingBtn.Enabled = true;
                };

                carLicenseCardFrontDownLoadUrlListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        carLicenseCardFrontImagSaved = true;
                        carLicenseCardFrontImagDownLoadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.carLicenceCardfrontimageuploadedmessage), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same steps for the car license back, stored under CarLicenseCardBack. It fills
        /// carLicenseCardBackImagSaved and its URL.
        /// </summary>
        public void UploadCarLicenseCardBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                StorageReference storagetRef = storageRef.Child(mAuth.CurrentUser.Uid);
                StorageReference imageRef = storagetRef.Child("images/CarLicenseCardBack/" + Guid.NewGuid().ToString());
                carLicenseCardBackCompletionListener = new TaskCompletionListeners();
                carLicenseCardBackDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath).AddOnFailureListener(carLicenseCardBackCompletionListener).AddOnSuccessListener(carLicenseCardBackCompletionListener);

                carLicenseCardBackCompletionListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(carLicenseCardBackDownLoadUrlListener).AddOnFailureListener(carLicenseCardBackCompletionListener);
                    }
                };


                carLicenseCardBackCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.carLicenceCardbackimageuploaderrormessage), Snackbar.LengthShort).Show();
                    saveSettingBtn.Enabled = true;
                };

                carLicenseCardBackDownLoadUrlListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        carLicenseCardBackImagSaved = true;
                        carLicenseCardBackImagDownLoadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.carLicenceCardbackimageuploadedmessage), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same steps for the car picture, stored under CarImage. It fills carImageSaved and
        /// carImageDownLoadUrl.
        /// </summary>
        public void UploadCarImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                StorageReference storagetRef = storageRef.Child(mAuth.CurrentUser.Uid);
                StorageReference imageRef = storagetRef.Child("images/CarImage/" + Guid.NewGuid().ToString());
                carImageCompletionListener = new TaskCompletionListeners();
                carImageDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath).AddOnFailureListener(carImageCompletionListener).AddOnSuccessListener(carImageCompletionListener);

                carImageCompletionListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(carImageDownLoadUrlListener).AddOnFailureListener(carImageCompletionListener);
                    }
                };


                carImageCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.carImageuploaderrormessage), Snackbar.LengthShort).Show();
                    saveSettingBtn.Enabled = true;
                };

                carImageDownLoadUrlListener.Successful += (o, e) =>
                {
                    if (o != null && o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        carImageSaved = true;
                        carImageDownLoadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.carImageuploadedmessage), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }



        /// <summary>
        /// Called by each of the eight download-URL callbacks. It returns without effect until
        /// every Saved flag is true. Then it writes the driver node, saves a local copy, shows a
        /// confirmation and opens MainActivity.
        /// </summary>
        void RegisterDriver()
        {
            try
            {
                //soft check if images are actually saved
                if (driverIdCardFrontImagSaved && driverImageSaved && driverIdCardBackImagSaved && driverLicenseCardFrontImagSaved && driverLicenseCardBackImagSaved && carLicenseCardFrontImagSaved && carLicenseCardBackImagSaved && carImageSaved)
                {
                    // The local copy uses a bool Status of false, while the database map below
                    // stores status as the string "0".
                    DataModels.DriverModel driverModel = new DataModels.DriverModel();
                    driverModel.UID = mAuth.CurrentUser.Uid;
                    driverModel.FullName = fullname;
                    driverModel.Phone = phone;
                    driverModel.Email = email;
                    driverModel.CarPlatNo = carPlateNo;
                    driverModel.Status = false;
                    driverModel.ProfileUrl = driverImageDownLoadUrl;
                    driverModel.DriverIDCardFrontUrl = driverIdCardFrontImagDownLoadUrl;
                    driverModel.DriverIDCardBackUrl = driverIdCardBackImagDownLoadUrl;
                    driverModel.DriverLicenseCardFrontUrl = driverLicenseCardFrontImagDownLoadUrl;
                    driverModel.DriverLicenseCardBackUrl = driverLicenseCardBackImagDownLoadUrl;
                    driverModel.CarLicenseCardFrontUrl = carLicenseCardFrontImagDownLoadUrl;
                    driverModel.CarLicenseCardBackUrl = carLicenseCardBackImagDownLoadUrl;
                    driverModel.CarUrl = carImageDownLoadUrl;
                    driverModel.SigninMethod = sigininMethod;
                    // The node is keyed by the Firebase uid, so one account maps to one driver
                    // record.
                    DatabaseReference currentUserRef = database.GetReference("zenvira/drivers/" + mAuth.CurrentUser.Uid);
                    // The database gets a Java HashMap of plain string values, and only the keys
                    // set here are written.
                    HashMap driverMap = new HashMap();
                    driverMap.Put("fullname", fullname);
                    driverMap.Put("phone", phone);
                    driverMap.Put("email", email);
                    // The time is UTC, formatted as yyyy-MM-dd HH:mm:ss with a 24-hour clock and
                    // no zone marker.
                    driverMap.Put("created_at", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                    driverMap.Put("carPlateNo", carPlateNo);
                    // status and shortTripEnabled start as the string "0" for every new record.
                    driverMap.Put("status", "0");
                    driverMap.Put("shortTripEnabled", "0");
                    driverMap.Put("profileUrl", driverImageDownLoadUrl);
                    driverMap.Put("driverIDCardFrontUrl", driverIdCardFrontImagDownLoadUrl);
                    driverMap.Put("driverIDCardBackUrl", driverIdCardBackImagDownLoadUrl);
                    driverMap.Put("driverLicenseCardFrontUrl", driverLicenseCardFrontImagDownLoadUrl);
                    driverMap.Put("driverLicenseCardBackUrl", driverLicenseCardBackImagDownLoadUrl);
                    driverMap.Put("carLicenseCardFrontUrl", carLicenseCardFrontImagDownLoadUrl);
                    driverMap.Put("carLicenseCardBackUrl", carLicenseCardBackImagDownLoadUrl);
                    driverMap.Put("carUrl", carImageDownLoadUrl);

                    driverMap.Put("signinMethod", sigininMethod);
                    // SetValue replaces whatever is stored at this node. Its task is not observed,
                    // so the steps below run without waiting for the write to finish.
                    currentUserRef.SetValue(driverMap);
                    // Stores the model through PrfilePreference, so the record's values are also
                    // kept locally.
                    PrfilePreference.SaveDriverToLocal(driverModel);
                    Snackbar.Make(rootView, "Driver is registered successfully", Snackbar.LengthShort).Show();
                    // Saving is enabled again because the submit is complete.
                    saveSettingBtn.Enabled = true;
                    // MainActivity is started on top, and this activity stays on the back stack.
                    StartActivity(typeof(MainActivity));
                }
            }
            catch (Exception ex)
            {
                // If building or writing the record throws, saving is enabled so the user can
                // submit again.
                saveSettingBtn.Enabled = true;
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows a modal error dialog with one Ok button. The local builder named alert hides the
        /// field of the same name, so the progress dialog fields are not touched.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton("Ok", (senderAlert, args) =>
                {
                    // The Ok handler disposes of the builder; the dialog itself closes through the
                    // negative button.
                    alert.Dispose();
                });
                alert.Show();
            }
            catch (Exception ex)
            {
                //loggin error here
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    // Like the progress dialog helpers, this adds MethodName only if the key is
                    // absent, so reports keep the first method name stored.
                    errorProperties.Add("MethodName", "ShowError");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Set in SetupFireBase; every upload builds its storage reference from storageRef.
        /// </summary>
        FirebaseStorage storage;
        StorageReference storageRef;
        //Google API
        private GoogleSignInOptions gso;
        /// <summary>
        /// gso and googleApiClient are built in ConnectViews. GetSignInIntent needs googleApiClient
        /// when the Google button is tapped.
        /// </summary>
        private GoogleApiClient googleApiClient;
        public void OnCancel() { }

        /// <summary>
        /// Handles an unsuccessful Google sign-in result. It closes the progress dialog opened by
        /// LoginWithGoogleButton_Click and shows the cancellation message, leaving the choice panel
        /// in place for another attempt.
        /// </summary>
        public void OnGoogleAuhFailed()
        {
            try
            {
                CloseProgressDialogue();
                string error = Resources.GetString(Resource.String.googlesignincanceled);
                Snackbar.Make(rootView, error, Snackbar.LengthShort).Show();
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }


    }
}
