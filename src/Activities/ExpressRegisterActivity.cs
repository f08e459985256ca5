/*
 * Runs a driver sign-up wizard inside one activity. The driver picks phone, e-mail, Google or
 * Facebook, fills essential, personal and vehicle details, and picks nine required document
 * photos; each step is shown by UpdateUI and left only when its validator passes. Picked images
 * are decoded in OnActivityResult and kept as previews, flags and Base64 text. After the last
 * document step the phone number is verified by SMS through Firebase, and a successful sign-in or
 * phone link runs SaveDriverInfo, then SaveDriverInfoToDB, which builds a DriverModel, hands it
 * on, stores it locally and opens MainActivity.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Android;
using Android.OS;
using Android.App;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using System.Runtime;
using Android.Runtime;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;

using Newtonsoft.Json;
using Firebase;
using Firebase.Auth;
using Firebase.Storage;
using Firebase.Database;



using Android.Gms;
using Android.Gms.Auth;
using Android.Gms.Auth.Api;
using Android.Gms.Tasks;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Util;

using Yuku.AmbilWarna;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Login.Widget;
using Refractored.Controls;
using Com.Mukesh.CountryPickerLib;
using Com.Mukesh.CountryPickerLib.Listeners;

using ExpressDriver.Helpers;
using ExpressDriver.EventListeners;
using ExpressDriver.DataModels;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Java.Util.Concurrent;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// One activity holds every registration step as a layout in a single content view, switched by
    /// UpdateUI rather than by separate activities. All entered data therefore lives in this
    /// object's fields until SaveDriverInfoToDB copies it into a DriverModel. The class receives
    /// OnSelectCountry as the country picker listener, and OnSuccess, OnError and OnCancel as the
    /// Facebook callback. The Register attribute sets the Java class name generated for the
    /// activity.
    /// </summary>
    [Android.App.ActivityAttribute(Label = "@string/app_name",
        Icon = "@mipmap/ic_launcher",
        MainLauncher = false,
        NoHistory = false,
        Theme = "@style/ExpressTheme")]
    [Register("id.selvolia.countrypickerdemo.MainActivity")]
    public class ExpressRegisterActivity : AppCompatActivity, IOnCountryPickerListener, IFacebookCallback
    {
        #region Private Constants
        /// <summary>
        /// Request codes 1000 to 1009 each name one image slot. OnActivityResult matches the
        /// returned code against them to choose which preview, Uri, flag and Base64 field a picked
        /// image fills. They must stay distinct from each other and from GOOGLE_SIGIN_REQUEST,
        /// because any code outside this set is passed to the Facebook callback manager.
        /// </summary>
        const int PROFILE_IMAGE_REQUSET = 1000;
        const int CAR_IMAGE_REQUSET = 1001;
        const int DRIVERIDFRONT_IMAGE_REQUSET = 1002;
        const int DRIVERIDBACK_IMAGE_REQUSET = 1003;
        const int DRIVERLICENSEFRONT_IMAGE_REQUSET = 1004;
        const int DRIVERLICENSEBACK_IMAGE_REQUSET = 1005;
        const int CARLICENSEFRONT_IMAGE_REQUSET = 1006;
        const int CARLICENSEBACK_IMAGE_REQUSET = 1007;
        const int CARTECHNICALVALIDATY_IMAGE_REQUSET = 1008;
        const int DRIVERDRUGDETECTION_IMAGE_REQUSET = 1009;
        /// <summary>
        /// Request code of the Google sign-in intent; OnActivityResult acts on it only while
        /// sigininMethod is Google, compared ignoring case.
        /// </summary>
        const int GOOGLE_SIGIN_REQUEST = 2000;
        /// <summary>
        /// ShowError receives this text with the exception message in place of {0}.
        /// </summary>
        const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// Request code given to RequestPermissions in CheckRequiredPermission and compared again
        /// in OnRequestPermissionsResult before the permission-required message is shown.
        /// </summary>
        const int requestLocationId = 0;
        #endregion
        #region Private Variables
        /// <summary>
        /// Every permission asked for in the single prompt from CheckRequiredPermission: two
        /// location permissions, storage read and write, and contacts, whatever the field name
        /// suggests.
        /// </summary>
        readonly string[] permissionGroupLocation = { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation, Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadContacts };
        /// <summary>
        /// Builder and dialog of the progress dialog now on screen. ShowProgressDialogue sets both,
        /// and CloseProgressDialogue clears both, taking a non-null builder as the sign that a
        /// dialog is up.
        /// </summary>
        AndroidX.AppCompat.App.AlertDialog.Builder alert;
        AndroidX.AppCompat.App.AlertDialog alertDialog;
        /// <summary>
        /// Localized error title, read at the start of OnCreate so that later handlers and catches
        /// can use it.
        /// </summary>
        string errorTitle;
        /// <summary>
        /// Step now on screen. GoBack reads it to pick the previous step, and
        /// TaskCompletionListener_Success checks it to move on from the essential-info step.
        /// </summary>
        Helpers.RegisterView currentView;
        /// <summary>
        /// Holds "Phone", "Email", "Google" or "facebook", with the case shown. Every comparison
        /// against it ignores case.
        /// </summary>
        string sigininMethod = string.Empty;
        /// <summary>
        /// Extra properties sent with Crashes.TrackError. A key is added only when absent, so
        /// Dictionary.Add is never called for a key already present.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        /// <summary>
        /// Email sign-up and phone, Google and Facebook sign-in each put a new listener here
        /// before adding their handlers, so an earlier attempt's handlers never run again.
        /// </summary>
        TaskCompletionListeners registerTaskCompletionListener = new TaskCompletionListeners();
        /// <summary>
        /// Each image slot has a pair of listeners: the first receives the PutFile result, the
        /// second the GetDownloadUrl result. The Upload...ToStore methods add their handlers to
        /// these fields.
        /// </summary>
        TaskCompletionListeners driverImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners carImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners driverIDFrontImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverIDFrontImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners driverIDBackImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverIDBackImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners driverLicenseFrontImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverLicenseFrontImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners driverLicenseBackImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverLicenseBackImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners carLicenseFrontImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carLicenseFrontImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners carLicenseBackImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carLicenseBackImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners carTechnicalValidityImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carTechnicalValidityImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners driverDrugDetectionImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverDrugDetectionImageDownLoadUrlListener = new TaskCompletionListeners();

        /// <summary>
        /// Colour the vehicle colour dialog opens with; the dialog's OK handler writes the chosen
        /// colour back here, so the next opening starts from the last choice.
        /// </summary>
        int _color = unchecked((int)0xffffff00);

        Button registerMethodWithPhoneBtn;
        Button registerMethodWithEmailBtn;
        Button registerContinueEssentialInfoBtn;
        Button registerContinuePersonalBtn;
        Button registerContinueVehicleDetailBtn;
        Button registerContinueDriverIDBtn;
        Button registerContinueDriverLicenseBtn;
        Button registerContinueCarLicenseBtn;
        Button registerContinueCarTechnicalValidityBtn;
        Button registerContinueDriverDrugDetectionBtn;
        Button registerDriverIDFrontBtn;
        Button registerDriverIDBackBtn;
        Button registerDriverLicenseFrontBtn;
        Button registerDriverLicenseBackBtn;
        Button registerCarLicenseFrontBtn;
        Button registerCarLicenseBackBtn;
        Button registerCarTechnicalValidityBtn;
        Button registerDriverDrugDetectionBtn;
        Button registerResendOTPCodeBtn;
        Button registerSubmitPhoneBtn;
        Button registerMethodGoogleBtn;
        LinearLayout txtRegisterVehicleColorImgBtnLayout;

        /// <summary>
        /// Root view every snackbar in this activity is attached to.
        /// </summary>
        LinearLayout layoutRegisterAccountRootView;
        LinearLayout layoutRegisterAccount;
        LinearLayout layoutRegisterMethod;
        LinearLayout layoutRegisterEssentialInfo;
        LinearLayout layoutRegisterPersonalInfo;
        LinearLayout layoutRegisterVehicleDetail;
        LinearLayout layoutRegisterDriverIDCard;
        LinearLayout layoutRegisterDriverLicenseCard;
        LinearLayout layoutRegisterCarLicenseCard;
        LinearLayout layoutRegisterCarTechnicalValidity;
        LinearLayout layoutRegisterDriverDrugDetection;
        LinearLayout layoutRegisterAccVerifyMobileNoMain;

        EditText txtRegisterMobileNumberCountryCode;
        EditText txtRegisterFullName;
        EditText txtRegisterEmail;
        EditText txtRegisterMobileNumber;
        EditText txtRegisterPassword;
        EditText txtRegisterConfirmPassword;
        EditText txtRegisterDateofBirth;
        EditText txtRegisterCountry;
        EditText txtRegisterState;
        EditText txtRegisterAddress;
        EditText txtRegisterVehiclePlateNo;
        EditText txtRegisterVehicleBrand;
        EditText txtRegisterVehicleModel;
        EditText txtRegisterVehicleYear;
        EditText txtRegisterAccVerfiyMobileOTPToken;

        EditText txtRegisterNationalID;
        EditText txtRegisterDriverLicenseExpireDate;
        EditText txtRegisterCarLicenseExpireDate;
        EditText txtRegisterDriverCode;

        ImageView imgRegisterBackBtn;
        ImageView imgRegisterAccVerifyMobileNoBackBtn;
        ImageView imgRegisterUpdateProfile;
        ImageView imgRegisterCarPhoto;
        ImageView imgRegisterDriverIDFront;
        ImageView imgRegisterDriverIDBack;
        ImageView imgRegisterDriverLicenseFront;
        ImageView imgRegisterDriverLicenseBack;
        ImageView imgRegisterCarLicenseFront;
        ImageView imgRegisterCarLicenseBack;
        ImageView imgRegisterCarTechnicalValidity;
        ImageView imgRegisterDriverDrugDetection;

        ImageButton txtRegisterVehicleColorImgBtn;
        ImageButton txtRegisterCountryImageBtn;
        ImageButton txtRegisterDateofBirthImgBtn;
        ImageButton txtRegisterDriverLicenseExpireDateImgBtn;
        ImageButton txtRegisterCarLicenseExpireDateImgBtn;

        Google.Android.Material.TextField.TextInputLayout txtRegisterVehicleColorLayout;
        Google.Android.Material.TextField.TextInputLayout txtRegisterPasswordLayout;
        Google.Android.Material.TextField.TextInputLayout txtRegisterConfirmPasswordLayout;

        /// <summary>
        /// Parsed from their text fields as dd/MM/yyyy by the validators and copied into the model.
        /// If the birth date field is left empty, dateofBirth keeps DateTime's default value of 1
        /// January 0001.
        /// </summary>
        DateTime dateofBirth;
        DateTime carLicenseExpireDate;
        DateTime driverLicenseExpireDate;

        /// <summary>
        /// currentSelectedCountry is null until OnSelectCountry runs; after that its Code goes into
        /// the model.
        /// </summary>
        CountryPicker countryPicker;
        Country currentSelectedCountry;

        ScrollView layoutRegisterPersonalInfoScrollView;
        ScrollView layoutRegisterVehicleDetailScrollView;

        /// <summary>
        /// The Uploaded flags are set in OnActivityResult as soon as an image is picked and
        /// decoded, before any network transfer; the step validators and SaveDriverInfoToDB read
        /// them. The matching Saved flags are set only when a Firebase Storage upload and its
        /// download-URL lookup have both succeeded.
        /// </summary>
        bool profileFileUploaded;
        bool profileFileSaved;

        bool carFileUploaded;
        bool carFileSaved;

        bool driverIDFrontFileUploaded;
        bool driverIDFrontFileSaved;

        bool driverIDBackFileUploaded;
        bool driverIDBackFileSaved;

        bool driverLicenseFrontFileUploaded;
        bool driverLicenseFrontFileSaved;

        bool driverLicenseBackFileUploaded;
        bool driverLicenseBackFileSaved;

        bool carLicenseFrontFileUploaded;
        bool carLicenseFrontFileSaved;

        bool carLicenseBackFileUploaded;
        bool carLicenseBackFileSaved;

        bool carTechnicalValidityFileUploaded;
        bool carTechnicalValidityFileSaved;

        bool driverDrugDetectionFileUploaded;
        bool driverDrugDetectionFileSaved;

        bool isColorPickerVisible;

        FirebaseStorage storage;
        StorageReference storageRef;
        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;

        /// <summary>
        /// Content Uris returned by the image chooser, kept for the Storage upload methods.
        /// </summary>
        Android.Net.Uri profileFilePath;
        Android.Net.Uri carFilePath;
        Android.Net.Uri driverIDFrontFilePath;
        Android.Net.Uri driverIDBackFilePath;
        Android.Net.Uri driverLicenseFrontFilePath;
        Android.Net.Uri driverLicenseBackFilePath;
        Android.Net.Uri carLicenseFrontFilePath;
        Android.Net.Uri carLicenseBackFilePath;
        Android.Net.Uri carTechnicalValidityFilePath;
        Android.Net.Uri driverDrugDetectionFilePath;

        /// <summary>
        /// Download URLs written by the upload success handlers.
        /// </summary>
        string profileFileDownLoadUrl;
        string carFileDownloadUrl;
        string driverIDFrontFileDownloadUrl;
        string driverIDBackFileDownloadUrl;
        string driverLicenseFrontFileDownloadUrl;
        string driverLicenseBackFileDownloadUrl;
        string carLicenseFrontFileDownloadUrl;
        string carLicenseBackFileDownloadUrl;
        string carTechnicalValidityFileDownloadUrl;
        string driverDrugDetectionFileDownloadUrl;

        /// <summary>
        /// Set when the referral-code lookup finds a match, cleared when it does not; copied into
        /// the model's referral fields.
        /// </summary>
        string ReferralDriverCode;
        string ReferralDriverID;
        /// <summary>
        /// Chosen vehicle colour as '#' followed by the hex digits from Java's Integer.toHexString.
        /// It stays null until a colour is confirmed with OK.
        /// </summary>
        string txtRegisterVehicleColor;

        /// <summary>
        /// Base64 text of each decoded bitmap from UtilityHelper.ConvertImageToBase64.
        /// SaveDriverInfoToDB stores this text, not a Storage URL, in the model's Url fields.
        /// </summary>
        string profileFileBase64;
        string carFileBase64;
        string driverIDFrontFileBase64;
        string driverIDBackFileBase64;
        string driverLicenseFrontFileBase64;
        string driverLicenseBackFileBase64;
        string carLicenseFrontFileBase64;
        string carLicenseBackFileBase64;
        string carTechnicalValidityFileBase64;
        string driverDrugDetectionFileBase64;

        /// <summary>
        /// Created on first use and reused by later saves or lookups.
        /// </summary>
        DriverDetailEventListener driverDetailEventListener;
        DriverCodeCheckEventListener driverCodeCheckEventListener;
        DriverModel CurrentDriverModel;
        PhoneAuthCallbacks phoneAuthCallbacks;
        /// <summary>
        /// Resend token and verification id from the last CodeSent callback. The id must be set
        /// before the OTP submit button does anything, and the token is passed to VerifyPhoneNumber
        /// when the resend button asks for a new SMS.
        /// </summary>
        PhoneAuthProvider.ForceResendingToken mResendToken;
        string mVerificationId;
        GoogleSignInOptions gso;
        GoogleApiClient googleApiClient;
        GoogleSignInAccount googleAccount;
        LoginButton registerMethodFaceBookBtn;
        ICallbackManager callBackManager;

        /// <summary>
        /// One listener is shared by all three date pickers. The three flags below record which
        /// field opened the picker, and the listener's handler writes only to fields whose flag is
        /// set.
        /// </summary>
        DatePickerChangeDataEventListener fromDatePickerChangeEventListener;
        bool isDOBBtnClicked = false;
        bool isDriverLicenseExpireDateBtnClicked = false;
        bool isCarLicenseExpireDateBtnClicked = false;

        /// <summary>
        /// Pairs of state code and state name for the chosen country; StateNames holds only the
        /// names for the drop-down. LoadStateByCountry refills both.
        /// </summary>
        List<KeyValuePair<string, string>> StateList;
        List<string> StateNames;
        ArrayAdapter stateNameAdapter;
        AndroidX.AppCompat.Widget.AppCompatAutoCompleteTextView dropEditProfileStates;

        /// <summary>
        /// Code of the state picked from the drop-down, or null when none was picked or the tapped
        /// name was not found in StateList.
        /// </summary>
        string CurrentSelectedState;

        bool isPhoneVerficationComplete;
        #endregion
        #region Overridden Functions
        /// <summary>
        /// Sets the layout, creates the shared date-picker listener and the state lists, then wires
        /// every view. The lists must exist before ConnectUIControl runs, because it builds the
        /// state adapter over StateNames. Any exception is shown using ERROR_TEMPLATE and reported
        /// to App Center.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    // Every later crash report from this activity carries its class name.
                    errorProperties.Add("ClassName", "ExpressRegisterActivity");
                }
                // Read before SetContentView, so the catch below already has a title if inflating
                // the layout fails.
                errorTitle = Resources.GetString(Resource.String.error);

                SetContentView(Resource.Layout.ExpressRegisterActivityView);
                fromDatePickerChangeEventListener = new DatePickerChangeDataEventListener();
                // Subscribed once for the activity's lifetime; every date picker raises DataChange
                // on this same object.
                fromDatePickerChangeEventListener.DataChange += FromDatePickerChangeEventListener_DataChange;

                StateList = new List<KeyValuePair<string, string>>();
                StateNames = new List<string>();

                // Must run after SetContentView, since every FindViewById inside it looks in this
                // layout.
                ConnectUIControl();
            }
            catch (Exception ex)
            {
                // A failure during setup is shown and reported. The activity stays open with
                // whatever views were wired before the failure.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "OnCreate");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        /// <summary>
        /// Routes each returned result by request code. Unknown codes go to Facebook, the Google
        /// code to Google sign-in, and each image code to its own slot. An image result counts only
        /// when resultCode is Ok and the intent carries a Uri, so a cancelled chooser leaves the
        /// slot unchanged. Only a non-null bitmap from GetBitmap sets the preview, the Uploaded
        /// flag and the Base64 text. A decode failure therefore leaves that step's validator
        /// blocking.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            Bitmap bitmap = null;
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);


                // A result whose request code is not one of this activity's own codes is treated
                // as Facebook's, whatever method was tried before. It is then handed to the
                // Facebook callback manager and goes no further here.
                if (requestCode != PROFILE_IMAGE_REQUSET && requestCode != CAR_IMAGE_REQUSET && requestCode != DRIVERIDFRONT_IMAGE_REQUSET && requestCode != DRIVERIDBACK_IMAGE_REQUSET && requestCode != DRIVERLICENSEFRONT_IMAGE_REQUSET && requestCode != DRIVERLICENSEBACK_IMAGE_REQUSET && requestCode != CARLICENSEFRONT_IMAGE_REQUSET && requestCode != CARLICENSEBACK_IMAGE_REQUSET && requestCode != CARTECHNICALVALIDATY_IMAGE_REQUSET && requestCode != DRIVERDRUGDETECTION_IMAGE_REQUSET && requestCode != GOOGLE_SIGIN_REQUEST)
                {
                    sigininMethod = "facebook";
                    // The manager exists once ConnectUIControl has reached InitFaceBook; it
                    // answers by calling this activity's OnSuccess, OnError or OnCancel.
                    callBackManager.OnActivityResult(requestCode, (int)resultCode, data);
                    return;
                }
                // Method and request code must both match. A Google result that arrives after
                // another method was chosen matches none of the image branches below and is
                // ignored.
                if ((string.Compare(sigininMethod, "google", true) == 0) && requestCode == GOOGLE_SIGIN_REQUEST)
                {
                    if (string.Compare(sigininMethod, "google", true) == 0)
                    {
                        // Closes the progress dialog opened by RegisterMethodGoogleBtn_Click
                        // before the result is read.
                        CloseProgressDialogue();
                    }
                    // A failed result shows its status text through the
                    // error_unknown_with_status_code string.
                    GoogleSignInResult result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                    if (result.IsSuccess)
                    {
                        GoogleSignInAccount account = result.SignInAccount;
                        // Passes the account on so its ID token can be exchanged for a Firebase
                        // sign-in.
                        SiginInWithGoogle(account);
                    }
                    else
                    {
                        ShowError(errorTitle, string.Format(Resources.GetString(Resource.String.error_unknown_with_status_code), result.Status.ToString()));
                    }
                    return;
                }

                // Example: tapping the profile photo opens the chooser with code 1000. Returning
                // with a picked image stores its Uri in profileFilePath, shows it in
                // imgRegisterUpdateProfile and sets profileFileUploaded. The profile photo is
                // optional, because no validator and not the save guard require this flag.
                if (requestCode == PROFILE_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    profileFilePath = data.Data;
                    bitmap = GetBitmap(profileFilePath, requestCode);
                    if (bitmap != null)
                    {
                        imgRegisterUpdateProfile.SetImageBitmap(bitmap);
                        profileFileUploaded = true;
                        // The Base64 text, not the Uri, is what ends up in the model's ProfileUrl.
                        profileFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }
                else if (requestCode == CAR_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    carFilePath = data.Data;
                    bitmap = GetBitmap(carFilePath, requestCode);
                    if (bitmap != null)
                    {
                        imgRegisterCarPhoto.SetImageBitmap(bitmap);
                        carFileUploaded = true;
                        carFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }
                else if (requestCode == DRIVERIDFRONT_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverIDFrontFilePath = data.Data;
                    bitmap = GetBitmap(driverIDFrontFilePath, requestCode);
                    if (bitmap != null)
                    {
                        imgRegisterDriverIDFront.SetImageBitmap(bitmap);
                        driverIDFrontFileUploaded = true;
                        driverIDFrontFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }
                else if (requestCode == DRIVERIDBACK_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverIDBackFilePath = data.Data;
                    bitmap = GetBitmap(driverIDBackFilePath, requestCode);
                    if (bitmap != null)
                    {
                        imgRegisterDriverIDBack.SetImageBitmap(bitmap);
                        driverIDBackFileUploaded = true;
                        driverIDBackFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }
                else if (requestCode == DRIVERLICENSEFRONT_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverLicenseFrontFilePath = data.Data;
                    bitmap = GetBitmap(driverLicenseFrontFilePath, requestCode);
                    if (bitmap != null)
                    {
                        imgRegisterDriverLicenseFront.SetImageBitmap(bitmap);
                        driverLicenseFrontFileUploaded = true;
                        driverLicenseFrontFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }
                else if (requestCode == DRIVERLICENSEBACK_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverLicenseBackFilePath = data.Data;
                    bitmap = GetBitmap(driverLicenseBackFilePath, requestCode);

                    if (bitmap != null)
                    {
                        imgRegisterDriverLicenseBack.SetImageBitmap(bitmap);
                        driverLicenseBackFileUploaded = true;
                        driverLicenseBackFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }
                else if (requestCode == CARLICENSEFRONT_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    carLicenseFrontFilePath = data.Data;
                    bitmap = GetBitmap(carLicenseFrontFilePath, requestCode);
                    if (bitmap != null)
                    {
                        imgRegisterCarLicenseFront.SetImageBitmap(bitmap);
                        carLicenseFrontFileUploaded = true;
                        carLicenseFrontFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }
                else if (requestCode == CARLICENSEBACK_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    carLicenseBackFilePath = data.Data;
                    bitmap = GetBitmap(carLicenseBackFilePath, requestCode);

                    if (bitmap != null)
                    {
                        imgRegisterCarLicenseBack.SetImageBitmap(bitmap);
                        carLicenseBackFileUploaded = true;
                        carLicenseBackFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }
                else if (requestCode == CARTECHNICALVALIDATY_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    carTechnicalValidityFilePath = data.Data;
                    bitmap = GetBitmap(carTechnicalValidityFilePath, requestCode);

                    if (bitmap != null)
                    {
                        imgRegisterCarTechnicalValidity.SetImageBitmap(bitmap);
                        carTechnicalValidityFileUploaded = true;
                        carTechnicalValidityFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }
                else if (requestCode == DRIVERDRUGDETECTION_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverDrugDetectionFilePath = data.Data;
                    bitmap = GetBitmap(driverDrugDetectionFilePath, requestCode);

                    if (bitmap != null)
                    {
                        imgRegisterDriverDrugDetection.SetImageBitmap(bitmap);
                        driverDrugDetectionFileUploaded = true;
                        driverDrugDetectionFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "OnActivityResult");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Getting Bitmap
        /// </summary>
        Bitmap GetBitmap(Android.Net.Uri imagePath, int requestCode)
        {
            Bitmap bitmap = null;

            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    bitmap = ImageDecoder.DecodeBitmap(ImageDecoder.CreateSource(ContentResolver, imagePath));
                }
                else
                {
                    bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, imagePath);
                }
            }
            catch (IOException ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                if (errorProperties != null && !errorProperties.ContainsKey("resultCode"))
                {
                    // Records which slot failed, for example 1002 for the ID front image.
                    errorProperties.Add("resultCode", requestCode.ToString());
                }
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "GetBitmap");
                }
                Crashes.TrackError(ex, errorProperties);
            }
            return bitmap;
        }
        #endregion

        /// <summary>
        /// Finds every view, attaches its click handler, binds the state drop-down to StateNames,
        /// and last sets up Firebase and Facebook. FindViewById returns null for an id that is not
        /// in the current layout, so the next handler subscription would throw into the catch
        /// below. Views after that point would then stay unwired.
        /// </summary>
        private void ConnectUIControl()
        {
            try
            {
                // A fresh model for this registration; SaveDriverInfoToDB fills it all at once at
                // the end.
                CurrentDriverModel = new DriverModel();

                //initialize the controls

                layoutRegisterAccountRootView = FindViewById<LinearLayout>(Resource.Id.layoutRegisterAccountRootView);
                // Step layouts; UpdateUI sets the visibility of all of them each time the step
                // changes.
                layoutRegisterAccount = FindViewById<LinearLayout>(Resource.Id.layoutRegisterAccount);
                layoutRegisterMethod = FindViewById<LinearLayout>(Resource.Id.layoutRegisterMethod);
                layoutRegisterEssentialInfo = FindViewById<LinearLayout>(Resource.Id.layoutRegisterEssentialInfo);
                layoutRegisterPersonalInfo = FindViewById<LinearLayout>(Resource.Id.layoutRegisterPersonalInfo);
                layoutRegisterVehicleDetail = FindViewById<LinearLayout>(Resource.Id.layoutRegisterVehicleDetail);
                layoutRegisterDriverIDCard = FindViewById<LinearLayout>(Resource.Id.layoutRegisterDriverIDCard);
                layoutRegisterDriverLicenseCard = FindViewById<LinearLayout>(Resource.Id.layoutRegisterDriverLicenseCard);
                layoutRegisterCarLicenseCard = FindViewById<LinearLayout>(Resource.Id.layoutRegisterCarLicenseCard);
                layoutRegisterCarTechnicalValidity = FindViewById<LinearLayout>(Resource.Id.layoutRegisterCarTechnicalValidity);
                layoutRegisterDriverDrugDetection = FindViewById<LinearLayout>(Resource.Id.layoutRegisterDriverDrugDetection);
                layoutRegisterAccVerifyMobileNoMain = FindViewById<LinearLayout>(Resource.Id.layoutRegisterAccVerifyMobileNoMain);


                layoutRegisterPersonalInfoScrollView = FindViewById<ScrollView>(Resource.Id.layoutRegisterPersonalInfoScrollView);
                layoutRegisterVehicleDetailScrollView = FindViewById<ScrollView>(Resource.Id.layoutRegisterVehicleDetailScrollView);

                // The phone and e-mail buttons only record the method and open the essential-info
                // step; nothing is sent to Firebase yet.
                registerMethodWithPhoneBtn = FindViewById<Button>(Resource.Id.registerMethodWithPhoneBtn);
                registerMethodWithPhoneBtn.Click += RegisterMethodWithPhoneBtn_Click;

                registerMethodWithEmailBtn = FindViewById<Button>(Resource.Id.registerMethodWithEmailBtn);
                registerMethodWithEmailBtn.Click += RegisterMethodWithEmailBtn_Click;

                // Each Continue button runs its step's validator before moving on.
                registerContinueEssentialInfoBtn = FindViewById<Button>(Resource.Id.registerContinueEssentialInfoBtn);
                registerContinueEssentialInfoBtn.Click += RegisterContinueEssentialInfoBtn_Click;

                registerContinuePersonalBtn = FindViewById<Button>(Resource.Id.registerContinuePersonalBtn);
                registerContinuePersonalBtn.Click += RegisterContinuePersonalBtn_Click;

                registerContinueVehicleDetailBtn = FindViewById<Button>(Resource.Id.registerContinueVehicleDetailBtn);
                registerContinueVehicleDetailBtn.Click += RegisterContinueVehicleDetailBtn_Click;

                registerContinueDriverIDBtn = FindViewById<Button>(Resource.Id.registerContinueDriverIDBtn);
                registerContinueDriverIDBtn.Click += RegisterContinueDriverIDBtn_Click;

                registerContinueDriverLicenseBtn = FindViewById<Button>(Resource.Id.registerContinueDriverLicenseBtn);
                registerContinueDriverLicenseBtn.Click += RegisterContinueDriverLicenseBtn_Click;

                registerContinueCarLicenseBtn = FindViewById<Button>(Resource.Id.registerContinueCarLicenseBtn);
                registerContinueCarLicenseBtn.Click += RegisterContinueCarLicenseBtn_Click;

                registerContinueCarTechnicalValidityBtn = FindViewById<Button>(Resource.Id.registerContinueCarTechnicalValidityBtn);
                registerContinueCarTechnicalValidityBtn.Click += RegisterContinueCarTechnicalValidityBtn_Click;

                registerContinueDriverDrugDetectionBtn = FindViewById<Button>(Resource.Id.registerContinueDriverDrugDetectionBtn);
                registerContinueDriverDrugDetectionBtn.Click += RegisterContinueDriverDrugDetectionBtn_Click;

                // Both back arrows call GoBack with the current step, so the arrow on the
                // phone-verification screen leads back to the drug detection step.
                imgRegisterBackBtn = FindViewById<ImageView>(Resource.Id.imgRegisterBackBtn);
                imgRegisterBackBtn.Click += ImgRegisterBackBtn_Click;

                imgRegisterAccVerifyMobileNoBackBtn = FindViewById<ImageView>(Resource.Id.imgRegisterAccVerifyMobileNoBackBtn);
                imgRegisterAccVerifyMobileNoBackBtn.Click += ImgRegisterAccVerifyMobileNoBackBtn_Click;

                // Each of the three date buttons sets its own flag and then opens the same shared
                // picker.
                txtRegisterDateofBirthImgBtn = FindViewById<ImageButton>(Resource.Id.txtRegisterDateofBirthImgBtn);
                txtRegisterDateofBirthImgBtn.Click += TxtRegisterDateofBirthImgBtn_Click;


                txtRegisterDriverLicenseExpireDateImgBtn = FindViewById<ImageButton>(Resource.Id.txtRegisterDriverLicenseExpireDateImgBtn);
                txtRegisterDriverLicenseExpireDateImgBtn.Click += TxtRegisterDriverLicenseExpireDateImgBtn_Click;

                txtRegisterCarLicenseExpireDateImgBtn = FindViewById<ImageButton>(Resource.Id.txtRegisterCarLicenseExpireDateImgBtn);
                txtRegisterCarLicenseExpireDateImgBtn.Click += TxtRegisterCarLicenseExpireDateImgBtn_Click;


                // The colour button and the layout around it open the same colour dialog.
                txtRegisterVehicleColorImgBtn = FindViewById<ImageButton>(Resource.Id.txtRegisterVehicleColorImgBtn);
                txtRegisterVehicleColorImgBtn.Click += TxtRegisterVehicleColorImgBtn_Click;

                txtRegisterFullName = FindViewById<EditText>(Resource.Id.txtRegisterFullName);
                txtRegisterEmail = FindViewById<EditText>(Resource.Id.txtRegisterEmail);
                txtRegisterPassword = FindViewById<EditText>(Resource.Id.txtRegisterPassword);
                txtRegisterConfirmPassword = FindViewById<EditText>(Resource.Id.txtRegisterConfirmPassword);
                txtRegisterPasswordLayout = FindViewById<TextInputLayout>(Resource.Id.txtRegisterPasswordLayout);
                txtRegisterConfirmPasswordLayout = FindViewById<TextInputLayout>(Resource.Id.txtRegisterConfirmPasswordLayout);

                txtRegisterDriverCode = FindViewById<EditText>(Resource.Id.txtRegisterDriverCode);
                txtRegisterDateofBirth = FindViewById<EditText>(Resource.Id.txtRegisterDateofBirth);
                txtRegisterCountry = FindViewById<EditText>(Resource.Id.txtRegisterCountry);
                txtRegisterMobileNumberCountryCode = FindViewById<EditText>(Resource.Id.txtRegisterMobileNumberCountryCode);
                txtRegisterMobileNumber = FindViewById<EditText>(Resource.Id.txtRegisterMobileNumber);
                dropEditProfileStates = FindViewById<AndroidX.AppCompat.Widget.AppCompatAutoCompleteTextView>(Resource.Id.drop_edit_profile_states);
                // The adapter wraps StateNames, which stays empty until a country is chosen.
                stateNameAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, StateNames);
                dropEditProfileStates.Adapter = stateNameAdapter;
                // Tapping a name maps it back to a state code.
                dropEditProfileStates.ItemClick += DropEditProfileStates_ItemClick;
                txtRegisterAddress = FindViewById<EditText>(Resource.Id.txtRegisterAddress);
                txtRegisterCountryImageBtn = FindViewById<ImageButton>(Resource.Id.txtRegisterCountryImageBtn);
                // The country button opens the searchable country picker.
                txtRegisterCountryImageBtn.Click += TxtRegisterCountryImageBtn_Click;

                txtRegisterVehiclePlateNo = FindViewById<EditText>(Resource.Id.txtRegisterVehiclePlateNo);
                txtRegisterVehicleBrand = FindViewById<EditText>(Resource.Id.txtRegisterVehicleBrand);
                txtRegisterVehicleModel = FindViewById<EditText>(Resource.Id.txtRegisterVehicleModel);
                txtRegisterVehicleYear = FindViewById<EditText>(Resource.Id.txtRegisterVehicleYear);
                txtRegisterAccVerfiyMobileOTPToken = FindViewById<EditText>(Resource.Id.txtRegisterAccVerfiyMobileOTPToken);

                txtRegisterNationalID = FindViewById<EditText>(Resource.Id.txtRegisterNationalID);
                txtRegisterDriverLicenseExpireDate = FindViewById<EditText>(Resource.Id.txtRegisterDriverLicenseExpireDate);
                txtRegisterCarLicenseExpireDate = FindViewById<EditText>(Resource.Id.txtRegisterCarLicenseExpireDate);

                imgRegisterUpdateProfile = FindViewById<ImageView>(Resource.Id.imgRegisterUpdateProfile);
                // Each image slot opens the chooser with its own request code; document slots can
                // be opened from both their preview image and their button.
                imgRegisterUpdateProfile.Click += ImgRegisterUpdateProfile_Click;

                imgRegisterCarPhoto = FindViewById<ImageView>(Resource.Id.imgRegisterCarPhoto);
                imgRegisterCarPhoto.Click += ImgRegisterCarPhoto_Click;

                imgRegisterDriverIDFront = FindViewById<ImageView>(Resource.Id.imgRegisterDriverIDFront);
                imgRegisterDriverIDFront.Click += ImgRegisterDriverIDFront_Click;

                imgRegisterDriverIDBack = FindViewById<ImageView>(Resource.Id.imgRegisterDriverIDBack);
                imgRegisterDriverIDBack.Click += ImgRegisterDriverIDBack_Click;

                imgRegisterDriverLicenseFront = FindViewById<ImageView>(Resource.Id.imgRegisterDriverLicenseFront);
                imgRegisterDriverLicenseFront.Click += ImgRegisterDriverLicenseFront_Click;

                imgRegisterDriverLicenseBack = FindViewById<ImageView>(Resource.Id.imgRegisterDriverLicenseBack);
                imgRegisterDriverLicenseBack.Click += ImgRegisterDriverLicenseBack_Click;

                imgRegisterCarLicenseFront = FindViewById<ImageView>(Resource.Id.imgRegisterCarLicenseFront);
                imgRegisterCarLicenseFront.Click += ImgRegisterCarLicenseFront_Click;

                imgRegisterCarLicenseBack = FindViewById<ImageView>(Resource.Id.imgRegisterCarLicenseBack);
                imgRegisterCarLicenseBack.Click += ImgRegisterCarLicenseBack_Click;

                imgRegisterCarTechnicalValidity = FindViewById<ImageView>(Resource.Id.imgRegisterCarTechnicalValidity);
                imgRegisterCarTechnicalValidity.Click += ImgRegisterCarTechnicalValidity_Click;

                imgRegisterDriverDrugDetection = FindViewById<ImageView>(Resource.Id.imgRegisterDriverDrugDetection);
                imgRegisterDriverDrugDetection.Click += ImgRegisterDriverDrugDetection_Click;

                registerDriverIDFrontBtn = FindViewById<Button>(Resource.Id.registerDriverIDFrontBtn);
                registerDriverIDFrontBtn.Click += RegisterDriverIDFrontBtn_Click;

                registerDriverIDBackBtn = FindViewById<Button>(Resource.Id.registerDriverIDBackBtn);
                registerDriverIDBackBtn.Click += RegisterDriverIDBackBtn_Click;

                registerDriverLicenseFrontBtn = FindViewById<Button>(Resource.Id.registerDriverLicenseFrontBtn);
                registerDriverLicenseFrontBtn.Click += RegisterDriverLicenseFrontBtn_Click;

                registerDriverLicenseBackBtn = FindViewById<Button>(Resource.Id.registerDriverLicenseBackBtn);
                registerDriverLicenseBackBtn.Click += RegisterDriverLicenseBackBtn_Click;

                registerCarLicenseFrontBtn = FindViewById<Button>(Resource.Id.registerCarLicenseFrontBtn);
                registerCarLicenseFrontBtn.Click += RegisterCarLicenseFrontBtn_Click;

                registerCarLicenseBackBtn = FindViewById<Button>(Resource.Id.registerCarLicenseBackBtn);
                registerCarLicenseBackBtn.Click += RegisterCarLicenseBackBtn_Click;

                registerCarTechnicalValidityBtn = FindViewById<Button>(Resource.Id.registerCarTechnicalValidityBtn);
                registerCarTechnicalValidityBtn.Click += RegisterCarTechnicalValidityBtn_Click;

                registerDriverDrugDetectionBtn = FindViewById<Button>(Resource.Id.registerDriverDrugDetectionBtn);
                registerDriverDrugDetectionBtn.Click += RegisterDriverDrugDetectionBtn_Click;



                registerResendOTPCodeBtn = FindViewById<Button>(Resource.Id.registerResendOTPCodeBtn);
                // Resend and submit act on the phone-verification layout.
                registerResendOTPCodeBtn.Click += RegisterResendOTPCodeBtn_Click;

                registerSubmitPhoneBtn = FindViewById<Button>(Resource.Id.registerSubmitPhoneBtn);
                registerSubmitPhoneBtn.Click += RegisterSubmitPhoneBtn_Click;


                registerMethodGoogleBtn = FindViewById<Button>(Resource.Id.registerMethodGoogleBtn);
                // The Facebook button is not wired here; InitFaceBook finds it as a LoginButton.
                registerMethodGoogleBtn.Click += RegisterMethodGoogleBtn_Click;

                txtRegisterVehicleColorImgBtnLayout = FindViewById<LinearLayout>(Resource.Id.txtRegisterVehicleColorImgBtnLayout);
                txtRegisterVehicleColorImgBtnLayout.Click += TxtRegisterVehicleColorImgBtnLayout_Click;

                // Firebase handles and Facebook login are set up after all other views are wired;
                // InitFaceBook also finds the Facebook button itself.
                InitializeFirebase();

                InitFaceBook();

            }
            catch (Exception ex)
            {

                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the colour dialog unless one is already showing.
        /// </summary>
        private void TxtRegisterVehicleColorImgBtnLayout_Click(object sender, EventArgs e)
        {
            if (!isColorPickerVisible)
            {
                ShowColorPicker();
            }
        }

        private void TxtRegisterVehicleColorImgBtn_Click(object sender, EventArgs e)
        {
            if (!isColorPickerVisible)
            {
                ShowColorPicker();
            }
        }

        /// <summary>
        /// Opens the AmbilWarna colour dialog with _color as the start colour and alpha selection
        /// off. isColorPickerVisible is set just before Show and cleared by both OK and Cancel, so
        /// a second tap while the dialog is open does nothing.
        /// </summary>
        private void ShowColorPicker()
        {
            if (!isColorPickerVisible)
            {
                AmbilWarnaDialog dialog = new AmbilWarnaDialog(this, _color, false);
                dialog.Ok += (object sender, AmbilWarnaDialog.OnAmbilWarnaListener.OnOkEventArgs e) =>
                {
                    _color = e.Color;
                    // Example: a chosen colour of 0xff3366cc, negative as an int, gives the hex
                    // text 'ff3366cc'. The stored value is then '#ff3366cc', which
                    // Color.ParseColor reads as alpha ff with red-green-blue 3366cc, and the
                    // button icon is tinted with it.
                    var draftColor = Java.Lang.Integer.ToHexString(_color);
                    txtRegisterVehicleColor = ("#" + draftColor);
                    txtRegisterVehicleColorImgBtn.SetColorFilter(Android.Graphics.Color.ParseColor(txtRegisterVehicleColor));
                    isColorPickerVisible = false;
                };
                dialog.Cancel += (object sender, AmbilWarnaDialog.OnAmbilWarnaListener.OnCancelEventArg e) =>
                {
                    isColorPickerVisible = false;
                };
                isColorPickerVisible = true;
                dialog.Show();
            }

        }

        /// <summary>
        /// Creates the lookup listener on first use and subscribes its handlers only then, so later
        /// checks reuse it without adding handlers twice. Create then starts a lookup for the typed
        /// code. The answer arrives in DriverCodeCheckEventListener_DataChange or
        /// DriverCodeCheckEventListener_Cancelled, and the wizard waits on the essential step until
        /// then.
        /// </summary>
        private void InitDriverCodeEventListener(string driverCode)
        {
            if (driverCodeCheckEventListener == null)
            {
                driverCodeCheckEventListener = new DriverCodeCheckEventListener();
                driverCodeCheckEventListener.DataChange += DriverCodeCheckEventListener_DataChange;
                driverCodeCheckEventListener.Cancelled += DriverCodeCheckEventListener_Cancelled;

            }
            driverCodeCheckEventListener.Create(driverCode);
        }

        /// <summary>
        /// Shows the lookup error; when Error is null, string.Format leaves the {0} place empty.
        /// </summary>
        private void DriverCodeCheckEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverCodeCheckEventListener)
            {
                var driverCodeListener = (sender as DriverCodeCheckEventListener);
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, driverCodeListener.Error?.Message));
            }
        }

        /// <summary>
        /// Accepts the code when the lookup returns child records and a child has a driverCode that
        /// is not blank. The referral code and that child's key are stored, and the wizard moves to
        /// the personal step. An empty result clears both referral fields and puts an error on the
        /// code field. So does a child without a usable driverCode. In both cases the wizard stays
        /// on the essential step.
        /// </summary>
        private void DriverCodeCheckEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverCodeCheckEventListener)
                {
                    var driverCodeListener = (sender as DriverCodeCheckEventListener);
                    if (driverCodeListener.Snapshot != null && driverCodeListener.Snapshot.HasChildren && driverCodeListener.Snapshot.Value != null)
                    {
                        if (driverCodeListener.Snapshot.Value != null && driverCodeListener.Snapshot.HasChildren)
                        {
                            // Children of the returned snapshot are walked one by one.
                            var detailChildren = driverCodeListener.Snapshot.Children.ToEnumerable<DataSnapshot>();
                            foreach (var detailSnapshot in detailChildren)
                            {
                                // A driverCode that is missing, empty or only whitespace counts as
                                // no match.
                                if (detailSnapshot.HasChild("driverCode") && !string.IsNullOrEmpty(Convert.ToString(detailSnapshot.Child("driverCode").Value)) && !string.IsNullOrWhiteSpace(Convert.ToString(detailSnapshot.Child("driverCode").Value)))
                                {
                                    ReferralDriverCode = Convert.ToString(detailSnapshot.Child("driverCode").Value);
                                    // The key of the matching child becomes ReferralDriverID.
                                    ReferralDriverID = detailSnapshot.Key;
                                    currentView = Helpers.RegisterView.PersonalInfoView;
                                    UpdateUI(currentView);

                                }
                                else
                                {
                                    ReferralDriverID = null;
                                    ReferralDriverCode = null;
                                    txtRegisterDriverCode.Error = Resources.GetString(Resource.String.driver_code_invalid_detail);
                                }
                            }
                        }
                    }
                    else
                    {
                        ReferralDriverID = null;
                        ReferralDriverCode = null;
                        txtRegisterDriverCode.Error = Resources.GetString(Resource.String.driver_code_invalid_detail);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "DriverCodeCheckEventListener_DataChange");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Maps the tapped name back to its state code by a case-insensitive search of StateList.
        /// If no pair matches, FirstOrDefault returns a default pair whose Key is null.
        /// CurrentSelectedState then becomes null, and SaveDriverInfoToDB leaves the model's State
        /// unset.
        /// </summary>
        private void DropEditProfileStates_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var itemValue = e.Parent.GetItemAtPosition(e.Position).ToString();
            var selectedState = StateList.Where(model => string.Compare(model.Value, itemValue, true) == 0).FirstOrDefault();
            CurrentSelectedState = selectedState.Key;
        }

        /// <summary>
        /// Makes the car licence field the target of the next date picked.
        /// </summary>
        private void TxtRegisterCarLicenseExpireDateImgBtn_Click(object sender, EventArgs e)
        {
            try
            {
                isCarLicenseExpireDateBtnClicked = true;
                ShowDatePickerDialog();
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Makes the birth date field the target of the next date picked; failures are only
        /// reported, not shown.
        /// </summary>
        private void TxtRegisterDateofBirthImgBtn_Click(object sender, EventArgs e)
        {
            try
            {
                isDOBBtnClicked = true;
                ShowDatePickerDialog();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }
        /// <summary>
        /// Makes the driver licence field the target of the next date picked.
        /// </summary>
        private void TxtRegisterDriverLicenseExpireDateImgBtn_Click(object sender, EventArgs e)
        {
            try
            {
                isDriverLicenseExpireDateBtnClicked = true;
                ShowDatePickerDialog();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }


        /// <summary>
        /// Opens a date picker preset to today. DatePickerDialog counts months from 0, hence Month
        /// - 1, so 15 March passes month index 2. Cancelling clears all three target flags, so a
        /// later pick cannot land in the wrong field. Failures here are reported to App Center but
        /// not shown to the driver.
        /// </summary>
        public void ShowDatePickerDialog()
        {
            try
            {

                var currentDate = DateTime.Now;
                var picker = new DatePickerDialog(this, fromDatePickerChangeEventListener, currentDate.Year, currentDate.Month - 1, currentDate.Day);
                picker.DatePicker.Touchables[0].PerformClick();
                picker.CancelEvent += (s, e) => isDOBBtnClicked = isCarLicenseExpireDateBtnClicked = isDriverLicenseExpireDateBtnClicked = false;
                picker.Show();
            }
            catch (Exception exception)
            {
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "ShowDatePickerDialog");
                }
                Crashes.TrackError(exception, errorProperties);
            }
        }

        /// <summary>
        /// Shared handler for all three date fields. Whichever flag is set decides which field
        /// receives the date; a cancelled picker clears the flags too.
        /// </summary>
        private void FromDatePickerChangeEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DatePickerChangeDataEventListener)
                {
                    var datePickerChangeEventListener = (sender as DatePickerChangeDataEventListener);
                    // Example: picking 5 March 2024 arrives as year 2024, month 2, day 5. Adding 1
                    // to the month gives 05/03/2024, the same dd/MM/yyyy form the validators parse
                    // back with the invariant culture.
                    if (isDOBBtnClicked)
                    {
                        txtRegisterDateofBirth.Text = new DateTime(datePickerChangeEventListener.SelectedYear, datePickerChangeEventListener.SelectedMonth + 1, datePickerChangeEventListener.SelectedDayOfMonth).ToString("dd/MM/yyyy");
                    }
                    if (isDriverLicenseExpireDateBtnClicked)
                    {
                        txtRegisterDriverLicenseExpireDate.Text = new DateTime(datePickerChangeEventListener.SelectedYear, datePickerChangeEventListener.SelectedMonth + 1, datePickerChangeEventListener.SelectedDayOfMonth).ToString("dd/MM/yyyy");
                    }
                    if (isCarLicenseExpireDateBtnClicked)
                    {
                        txtRegisterCarLicenseExpireDate.Text = new DateTime(datePickerChangeEventListener.SelectedYear, datePickerChangeEventListener.SelectedMonth + 1, datePickerChangeEventListener.SelectedDayOfMonth).ToString("dd/MM/yyyy");
                    }
                }
                // The finally block below also runs after this return. It clears every flag, so
                // the next date is routed only by the next button press.
                return;
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
            finally
            {
                isDOBBtnClicked = false;
                isCarLicenseExpireDateBtnClicked = false;
                isDriverLicenseExpireDateBtnClicked = false;
            }

        }

        /// <summary>
        /// Configures the Facebook LoginButton to ask for the public profile and e-mail, and ties
        /// it to a callback manager that reports to this activity's OnSuccess, OnError and
        /// OnCancel. The login screen's result reaches the manager only through OnActivityResult,
        /// which forwards every request code this activity does not own.
        /// </summary>
        private void InitFaceBook()
        {
            registerMethodFaceBookBtn = FindViewById<LoginButton>(Resource.Id.registerMethodFaceBookBtn);
            registerMethodFaceBookBtn.SetPermissions(new List<string>()
            {"public_profile","email"});
            callBackManager = CallbackManagerFactory.Create();
            registerMethodFaceBookBtn.RegisterCallback(callBackManager, this);
        }

        /// <summary>
        /// Builds the sign-in options, which request an ID token for the configured web client id
        /// and the e-mail address. It also builds a GoogleApiClient with the sign-in API and
        /// connects it as soon as it is built. Each object is made only once per activity. The ID
        /// token requested here is what SiginInWithGoogle exchanges for a Firebase credential.
        /// </summary>
        private void InitGoogleSignIn()
        {
            if (gso == null)
            {
                gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn).RequestIdToken("YOUR_WEB_CLIENT_ID.apps.googleusercontent.com").RequestEmail().Build();
            }
            if (googleApiClient == null)
            {
                googleApiClient = new GoogleApiClient.Builder(this)
                    .AddApi(Auth.GOOGLE_SIGN_IN_API, gso).Build();
                googleApiClient.Connect();
            }
        }

        /// <summary>
        /// Returns without a message of its own when a permission is missing, because
        /// CheckRequiredPermission has just prompted for it; the driver must tap again once the
        /// prompt is answered. With permissions and a connection present, the method becomes
        /// Google, a progress dialog opens and the account chooser starts. Its result comes back to
        /// OnActivityResult under GOOGLE_SIGIN_REQUEST.
        /// </summary>
        private void RegisterMethodGoogleBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (!CheckRequiredPermission())
                {
                    return;
                }
                if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
                {
                    ShowError(Resources.GetString(Resource.String.error), Resources.GetString(Resource.String.no_internet_message));
                    return;
                }
                InitGoogleSignIn();
                sigininMethod = "Google";
                ShowProgressDialogue();
                Intent signInIntent = Auth.GoogleSignInApi.GetSignInIntent(googleApiClient);
                StartActivityForResult(signInIntent, GOOGLE_SIGIN_REQUEST);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        #region Driver Registeration Event Handler Function

        /// <summary>
        /// Chooses phone sign-up; the number itself is verified only after the document steps, in
        /// ValidatePhoneNumber.
        /// </summary>
        void RegisterMethodWithPhoneBtn_Click(object sender, EventArgs e)
        {
            sigininMethod = "Phone";
            currentView = Helpers.RegisterView.EssentialInfoView;
            UpdateUI(currentView);
        }

        /// <summary>
        /// Chooses e-mail sign-up; the Firebase account is created when the essential-info step is
        /// submitted.
        /// </summary>
        void RegisterMethodWithEmailBtn_Click(object sender, EventArgs e)
        {
            sigininMethod = "Email";
            currentView = Helpers.RegisterView.EssentialInfoView;
            UpdateUI(currentView);
        }

        void RegisterContinueEssentialInfoBtn_Click(object sender, EventArgs e)
        {
            // Validation runs first, so no account is created for a form with errors. When the
            // signed-in user's e-mail already equals the typed one, ignoring case, as after going
            // back and forward, no second account is made and the wizard just continues.
            if (!isValidateEssentialInfoForm())
                return;

            // An e-mail driver's account is made here, so that the record is saved under the uid
            // that the same e-mail and password sign in with; the wizard goes on once it is made.
            if (string.Compare(sigininMethod, "email", true) == 0 && string.Compare(firebaseAuth.CurrentUser?.Email, txtRegisterEmail.Text, true) != 0)
                CreateUserWithEmailAndPassword();
            else
                ContinueEssentialInfo();
        }

        /// <summary>
        /// Either starts the referral-code lookup, whose handler moves to the personal step only
        /// for a known code, or goes straight to the personal step when no code was typed.
        /// </summary>
        private void ContinueEssentialInfo()
        {
            // A code made only of whitespace counts as none.
            if (!string.IsNullOrEmpty(txtRegisterDriverCode.Text) && !string.IsNullOrWhiteSpace(txtRegisterDriverCode.Text))
            {
                //check driver code
                InitDriverCodeEventListener(txtRegisterDriverCode.Text);
            }
            else
            {
                currentView = Helpers.RegisterView.PersonalInfoView;
                UpdateUI(currentView);
            }

        }

        /// <summary>
        /// Each Continue handler from here on validates its own step and advances exactly one step.
        /// A failing validator leaves the current layout on screen, with errors on the fields or a
        /// snackbar.
        /// </summary>
        void RegisterContinuePersonalBtn_Click(object sender, EventArgs e)
        {
            if (!isValidatePersonalInfoForm())
                return;
            currentView = Helpers.RegisterView.VehicleDetailView;
            UpdateUI(currentView);
        }

        void RegisterContinueVehicleDetailBtn_Click(object sender, EventArgs e)
        {
            if (!isValidateVehichleDetailForm())
                return;
            currentView = Helpers.RegisterView.DriverIdUploadDocView;
            UpdateUI(currentView);
        }

        void RegisterContinueDriverIDBtn_Click(object sender, EventArgs e)
        {
            if (!isValidDriverIdForm())
                return;
            currentView = Helpers.RegisterView.DriverLicenseUploadDocView;
            UpdateUI(currentView);
        }

        void RegisterContinueDriverLicenseBtn_Click(object sender, EventArgs e)
        {
            if (!isValidDriverLicenseForm())
                return;
            currentView = Helpers.RegisterView.CarLicenseUploadDocView;
            UpdateUI(currentView);
        }

        void RegisterContinueCarLicenseBtn_Click(object sender, EventArgs e)
        {
            if (!isValidCarLicenseForm())
                return;
            currentView = Helpers.RegisterView.CarTechnicalValidityUploadDocView;
            UpdateUI(currentView);
        }

        void RegisterContinueCarTechnicalValidityBtn_Click(object sender, EventArgs e)
        {
            if (!isValidCarTechnicalValidityForm())
                return;
            currentView = Helpers.RegisterView.DriverDrugDetectionUploadDocView;
            UpdateUI(currentView);
        }

        /// <summary>
        /// Last document step. After the image check, the permission check and the connection
        /// check, the phone number is sent for SMS verification. The wizard moves to the
        /// verification layout only when Firebase reports that the code was sent.
        /// </summary>
        void RegisterContinueDriverDrugDetectionBtn_Click(object sender, EventArgs e)
        {
            if (!isValidDriverDrugDetectionForm())
                return;
            if (!CheckRequiredPermission())
            {
                return;
            }
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.error), Resources.GetString(Resource.String.no_internet_message));
                return;
            }
            // A missing permission or connection above stops before any SMS is requested.
            ValidatePhoneNumber();
        }
        #endregion

        #region Common Btn Click Function
        void ImgRegisterAccVerifyMobileNoBackBtn_Click(object sender, EventArgs e)
        {
            // Both back arrows share GoBack, so the step left depends only on currentView.
            GoBack(this.currentView);
        }
        void ImgRegisterBackBtn_Click(object sender, EventArgs e)
        {
            GoBack(this.currentView);
        }

        /// <summary>
        /// Moves one step back along the fixed order: method choice, essential, personal, vehicle,
        /// ID, driver licence, car licence, technical validity, drug detection, phone verification.
        /// From the method-choice step, PaymentMethodView, it opens ExpressLoginRegisterActivity
        /// and finishes this activity. Layouts are only hidden, so typed text and picked images
        /// remain when the driver comes forward again.
        /// </summary>
        private void GoBack(Helpers.RegisterView registerView)
        {
            switch (registerView)
            {
                case Helpers.RegisterView.PaymentMethodView:
                    // Finishing here drops every entered value, since it was held only in this
                    // activity.
                    StartActivity(typeof(ExpressLoginRegisterActivity));
                    this.Finish();
                    break;
                case Helpers.RegisterView.EssentialInfoView:
                    currentView = Helpers.RegisterView.PaymentMethodView;
                    UpdateUI(currentView);
                    break;
                case Helpers.RegisterView.PersonalInfoView:
                    currentView = Helpers.RegisterView.EssentialInfoView;
                    UpdateUI(currentView);
                    break;
                case Helpers.RegisterView.VehicleDetailView:
                    currentView = Helpers.RegisterView.PersonalInfoView;
                    UpdateUI(currentView);
                    break;
                case Helpers.RegisterView.DriverIdUploadDocView:
                    currentView = Helpers.RegisterView.VehicleDetailView;
                    UpdateUI(currentView);
                    break;
                case Helpers.RegisterView.DriverLicenseUploadDocView:
                    currentView = Helpers.RegisterView.DriverIdUploadDocView;
                    UpdateUI(currentView);
                    break;
                case Helpers.RegisterView.CarLicenseUploadDocView:
                    currentView = Helpers.RegisterView.DriverLicenseUploadDocView;
                    UpdateUI(currentView);
                    break;
                case Helpers.RegisterView.CarTechnicalValidityUploadDocView:
                    currentView = Helpers.RegisterView.CarLicenseUploadDocView;
                    UpdateUI(currentView);
                    break;
                case Helpers.RegisterView.DriverDrugDetectionUploadDocView:
                    currentView = Helpers.RegisterView.CarTechnicalValidityUploadDocView;
                    UpdateUI(currentView);
                    break;
                case Helpers.RegisterView.PhoneVerfication:
                    // Going back from the code screen does not cancel the sent SMS; the stored
                    // verification id stays set.
                    currentView = Helpers.RegisterView.DriverDrugDetectionUploadDocView;
                    UpdateUI(currentView);
                    break;
            }
        }

        /// <summary>
        /// Shows one step by setting all thirteen views in every case. The account container and
        /// the step's own layout are made visible, together with their scroll views for the
        /// personal and vehicle steps, and everything else is set to Gone. Phone verification also
        /// hides the account container and shows only the verification layout. A newly added step
        /// layout has to be set in every case, or it keeps whatever state the previous step left it
        /// in.
        /// </summary>
        private void UpdateUI(Helpers.RegisterView registerView)
        {
            switch (registerView)
            {
                // The method-choice layout is the one shown for PaymentMethodView.
                case Helpers.RegisterView.PaymentMethodView:
                    //Account layout
                    layoutRegisterAccount.Visibility = ViewStates.Visible;
                    layoutRegisterMethod.Visibility = ViewStates.Visible;
                    layoutRegisterEssentialInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfoScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetail.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetailScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterDriverIDCard.Visibility = ViewStates.Gone;
                    layoutRegisterDriverLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarTechnicalValidity.Visibility = ViewStates.Gone;
                    layoutRegisterDriverDrugDetection.Visibility = ViewStates.Gone;
                    layoutRegisterAccVerifyMobileNoMain.Visibility = ViewStates.Gone;


                    break;
                case Helpers.RegisterView.EssentialInfoView:
                    //Account layout
                    layoutRegisterAccount.Visibility = ViewStates.Visible;
                    layoutRegisterMethod.Visibility = ViewStates.Gone;
                    layoutRegisterEssentialInfo.Visibility = ViewStates.Visible;
                    layoutRegisterPersonalInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfoScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetail.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetailScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterDriverIDCard.Visibility = ViewStates.Gone;
                    layoutRegisterDriverLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarTechnicalValidity.Visibility = ViewStates.Gone;
                    layoutRegisterDriverDrugDetection.Visibility = ViewStates.Gone;
                    layoutRegisterAccVerifyMobileNoMain.Visibility = ViewStates.Gone;


                    break;
                case Helpers.RegisterView.PersonalInfoView:
                    //Account layout
                    layoutRegisterAccount.Visibility = ViewStates.Visible;
                    layoutRegisterMethod.Visibility = ViewStates.Gone;
                    layoutRegisterEssentialInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfo.Visibility = ViewStates.Visible;
                    layoutRegisterPersonalInfoScrollView.Visibility = ViewStates.Visible;
                    layoutRegisterVehicleDetail.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetailScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterDriverIDCard.Visibility = ViewStates.Gone;
                    layoutRegisterDriverLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarTechnicalValidity.Visibility = ViewStates.Gone;
                    layoutRegisterDriverDrugDetection.Visibility = ViewStates.Gone;
                    layoutRegisterAccVerifyMobileNoMain.Visibility = ViewStates.Gone;


                    break;
                case Helpers.RegisterView.VehicleDetailView:
                    //Account layout
                    layoutRegisterAccount.Visibility = ViewStates.Visible;
                    layoutRegisterMethod.Visibility = ViewStates.Gone;
                    layoutRegisterEssentialInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfoScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetail.Visibility = ViewStates.Visible;
                    layoutRegisterVehicleDetailScrollView.Visibility = ViewStates.Visible;
                    layoutRegisterDriverIDCard.Visibility = ViewStates.Gone;
                    layoutRegisterDriverLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarTechnicalValidity.Visibility = ViewStates.Gone;
                    layoutRegisterDriverDrugDetection.Visibility = ViewStates.Gone;
                    layoutRegisterAccVerifyMobileNoMain.Visibility = ViewStates.Gone;


                    break;
                case Helpers.RegisterView.DriverIdUploadDocView:
                    //Account layout
                    layoutRegisterAccount.Visibility = ViewStates.Visible;
                    layoutRegisterMethod.Visibility = ViewStates.Gone;
                    layoutRegisterEssentialInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfoScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetail.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetailScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterDriverIDCard.Visibility = ViewStates.Visible;
                    layoutRegisterDriverLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarTechnicalValidity.Visibility = ViewStates.Gone;
                    layoutRegisterDriverDrugDetection.Visibility = ViewStates.Gone;
                    layoutRegisterAccVerifyMobileNoMain.Visibility = ViewStates.Gone;


                    break;
                case Helpers.RegisterView.DriverLicenseUploadDocView:
                    //Account layout
                    layoutRegisterAccount.Visibility = ViewStates.Visible;
                    layoutRegisterMethod.Visibility = ViewStates.Gone;
                    layoutRegisterEssentialInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfoScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetail.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetailScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterDriverIDCard.Visibility = ViewStates.Gone;
                    layoutRegisterDriverLicenseCard.Visibility = ViewStates.Visible;
                    layoutRegisterCarLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarTechnicalValidity.Visibility = ViewStates.Gone;
                    layoutRegisterDriverDrugDetection.Visibility = ViewStates.Gone;
                    layoutRegisterAccVerifyMobileNoMain.Visibility = ViewStates.Gone;


                    break;
                case Helpers.RegisterView.CarLicenseUploadDocView:
                    //Account layout
                    layoutRegisterAccount.Visibility = ViewStates.Visible;
                    layoutRegisterMethod.Visibility = ViewStates.Gone;
                    layoutRegisterEssentialInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfoScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetail.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetailScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterDriverIDCard.Visibility = ViewStates.Gone;
                    layoutRegisterDriverLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarLicenseCard.Visibility = ViewStates.Visible;
                    layoutRegisterCarTechnicalValidity.Visibility = ViewStates.Gone;
                    layoutRegisterDriverDrugDetection.Visibility = ViewStates.Gone;
                    layoutRegisterAccVerifyMobileNoMain.Visibility = ViewStates.Gone;


                    break;
                case Helpers.RegisterView.CarTechnicalValidityUploadDocView:
                    //Account layout
                    layoutRegisterAccount.Visibility = ViewStates.Visible;
                    layoutRegisterMethod.Visibility = ViewStates.Gone;
                    layoutRegisterEssentialInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfoScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetail.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetailScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterDriverIDCard.Visibility = ViewStates.Gone;
                    layoutRegisterDriverLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarTechnicalValidity.Visibility = ViewStates.Visible;
                    layoutRegisterDriverDrugDetection.Visibility = ViewStates.Gone;
                    layoutRegisterAccVerifyMobileNoMain.Visibility = ViewStates.Gone;


                    break;
                case Helpers.RegisterView.DriverDrugDetectionUploadDocView:
                    //Account layout
                    layoutRegisterAccount.Visibility = ViewStates.Visible;
                    layoutRegisterMethod.Visibility = ViewStates.Gone;
                    layoutRegisterEssentialInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfoScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetail.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetailScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterDriverIDCard.Visibility = ViewStates.Gone;
                    layoutRegisterDriverLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarTechnicalValidity.Visibility = ViewStates.Gone;
                    layoutRegisterDriverDrugDetection.Visibility = ViewStates.Visible;
                    layoutRegisterAccVerifyMobileNoMain.Visibility = ViewStates.Gone;


                    break;
                // The verification layout lies outside the account container, which is why the
                // account container is hidden here.
                case Helpers.RegisterView.PhoneVerfication:
                    //Account layout
                    layoutRegisterAccount.Visibility = ViewStates.Gone;
                    layoutRegisterMethod.Visibility = ViewStates.Gone;
                    layoutRegisterEssentialInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfo.Visibility = ViewStates.Gone;
                    layoutRegisterPersonalInfoScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetail.Visibility = ViewStates.Gone;
                    layoutRegisterVehicleDetailScrollView.Visibility = ViewStates.Gone;
                    layoutRegisterDriverIDCard.Visibility = ViewStates.Gone;
                    layoutRegisterDriverLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarLicenseCard.Visibility = ViewStates.Gone;
                    layoutRegisterCarTechnicalValidity.Visibility = ViewStates.Gone;
                    layoutRegisterDriverDrugDetection.Visibility = ViewStates.Gone;
                    layoutRegisterAccVerifyMobileNoMain.Visibility = ViewStates.Visible;


                    break;


            }
        }


        /// <summary>
        /// Checks name, e-mail and password together and returns false when any of them fails. Each
        /// failing field gets its own error, rather than the check stopping at the first failure.
        /// </summary>
        private bool isValidateEssentialInfoForm()
        {

            string pattern = "\\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z";
            // Password rule: at least two digits, a letter, an uppercase letter, one character
            // that is neither letter nor digit, and 8 or more characters in all. It also accepts
            // letters from the listed Unicode ranges. The match is case-sensitive, so the uppercase
            // lookahead needs an uppercase letter.
            string passwordPattern = "^(?=(.*\\d){2})(?=.*[\\u0621-\\u064A\\u0660-\\u0669a-zA-Za-z])(?=.*[\\u0621-\\u064A\\u0660-\\u0669A-Z])(?=.*[^\\u0621-\\u064A\\u0660-\\u0669a-zA-Z\\d]).{8,}$";
            // Starts true and only ever turns false, so one failure anywhere decides the result.
            var formStatus = true;

            var fullName = txtRegisterFullName.Text;
            // An empty or whitespace-only name fails, and so does one shorter than six characters:
            // 'Ali Sa' (six characters, space included) passes, 'Ali' fails.
            if (string.IsNullOrEmpty(fullName) || string.IsNullOrWhiteSpace(fullName) || fullName.Length < 6)
            {
                txtRegisterFullName.Error = Resources.GetString(Resource.String.name_error_detail);
                if (formStatus)
                    formStatus = false;
            }

            string strResultemail = txtRegisterEmail.Text;
            bool IsEmailType = Regex.IsMatch(strResultemail, pattern, RegexOptions.IgnoreCase);
            if (!IsEmailType)
            {
                txtRegisterEmail.Error = Resources.GetString(Resource.String.email_no_valid);
                if (formStatus)
                    formStatus = false;
            }

            string password = txtRegisterPassword.Text;
            string confirmPass = txtRegisterConfirmPassword.Text;
            // The comparison is case-sensitive: passwords that differ only in letter case do not
            // match.
            var passwordComparison = string.Compare(password, confirmPass, false);
            if (passwordComparison != 0)
            {
                txtRegisterConfirmPassword.Error = Resources.GetString(Resource.String.mismatch_password_error);
                if (formStatus)
                    formStatus = false;
            }
            else if (txtRegisterPassword.Visibility == ViewStates.Visible)
            {
                // Reached only when both entries match and the password box is shown. For Google
                // or Facebook drivers SetGoogleUI or SetFacebookUI hides it, both boxes stay
                // empty, '' equals '', and no password rule applies. Example: 'Abcdef12!' passes;
                // 'abcdef12!' fails for want of an uppercase letter.
                bool isPasswordType = Regex.IsMatch(password, passwordPattern);
                if (!isPasswordType)
                {
                    txtRegisterPassword.Error = Resources.GetString(Resource.String.invalid_password_type);
                    if (formStatus)
                        formStatus = false;
                }
            }

            return formStatus;
        }

        private void TxtRegisterCountryImageBtn_Click(object sender, EventArgs e)
        {
            ShowPicker();
        }

        /// <summary>
        /// Builds the country picker with search on, sorted by name, with this activity as
        /// listener, so the choice arrives in OnSelectCountry.
        /// </summary>
        void ShowPicker()
        {
            var builder = new CountryPicker.Builder().With(this).Listener(this);
            var theme = 1;
            builder.Theme(theme).CanSearch(true).SortBy(CountryPicker.SortByName);
            countryPicker = builder.Build();
            countryPicker.ShowDialog(this);

        }

        /// <summary>
        /// Fills the country name and the dial-code field from the chosen country, then loads that
        /// country's states by its code. The phone validation and the SMS request both put the
        /// dial-code field in front of the typed number.
        /// </summary>
        public void OnSelectCountry(Country country)
        {
            currentSelectedCountry = country;
            txtRegisterCountry.Text = currentSelectedCountry.Name;
            txtRegisterMobileNumberCountryCode.Text = currentSelectedCountry.DialCode;
            LoadStateByCountry(currentSelectedCountry.Code);
        }

        /// <summary>
        /// Reads the countries_states raw XML and selects each states node of the country_state
        /// whose iso2 equals the given code. StateList, StateNames and the adapter are then
        /// refilled from each node's state_code and name. When no node matches, the previous
        /// country's states stay in the lists. Any exception is swallowed, leaving the drop-down as
        /// it was.
        /// </summary>
        public void LoadStateByCountry(string countryCode)
        {
            try
            {
                string data = null;
                // The whole raw resource is read into one string before parsing.
                using (StreamReader reader = new StreamReader(Android.App.Application.Context.Resources.OpenRawResource(Resource.Raw.countries_states)))
                {
                    data = reader.ReadToEnd();
                }
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(data);


                // Example: code 'EG' gives the XPath
                // //countries_states/country_state[iso2='EG']/states.
                List<XmlNode> states = doc.SelectNodes(String.Format("//countries_states/country_state[iso2='{0}']/states", countryCode)).Cast<XmlNode>().ToList();


                if (states != null && states.Count > 0)
                {
                    StateList.Clear();
                    StateNames.Clear();

                    stateNameAdapter.Clear();
                    foreach (XmlNode stateNode in states)
                    {
                        // Each states node needs state_code and name children. If one is missing,
                        // SelectSingleNode returns null, the InnerText call throws, and the empty
                        // catch ends the loop with the lists only partly refilled.
                        StateList.Add(new KeyValuePair<string, string>(stateNode.SelectSingleNode("state_code").InnerText, stateNode.SelectSingleNode("name").InnerText));
                        StateNames.Add(stateNode.SelectSingleNode("name").InnerText);

                        stateNameAdapter.Add(stateNode.SelectSingleNode("name").InnerText);
                    }
                    // Re-runs the adapter's filter with the text already in the drop-down, so the
                    // suggestion list reflects the new names.
                    stateNameAdapter.Filter.InvokeFilter(dropEditProfileStates.Text, dropEditProfileStates);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks the national ID, the phone number and the optional birth date, marking each
        /// failing field, and returns false when any of them fails.
        /// </summary>
        private bool isValidatePersonalInfoForm()
        {

            var formStatus = true;
            bool isMatch;
            string fieldText = null;
            // The input is built from country code, a dot and the number. It needs '+', one to
            // three digits, the dot, then four to fourteen digits, in ASCII or Arabic-Indic form,
            // with an optional suffix starting with x. Example: '+20' and '1001234567' give
            // '+20.1001234567', which matches; a country code typed without '+' fails.
            string phoneNumberpattern = "^\\+[\\u0660-\\u06690-9]{1,3}\\.[\\u0660-\\u06690-9]{4,14}(?:x.+)?$";
            // Fourteen characters. The first is 2 or 3, positions four and six are limited to 0–1
            // and 0–3, and positions eight and nine must form one of the listed two-digit codes,
            // in ASCII or Arabic-Indic digits. The last five are any decimal digits. Example:
            // 29001011234567 has 1 and 2 at positions eight and nine, giving the listed code 12,
            // and matches.
            string nationalIDpattern = "^(2|3)[\\u0660-\\u06690-9][\\u0660-\\u06690-9][\\u0660-\\u06610-1][\\u0660-\\u06690-9][\\u0660-\\u06630-3][\\u0660-\\u06690-9](01|02|03|04|11|12|13|14|15|16|17|18|19|21|22|23|24|25|26|27|28|29|31|32|33|34|35|88|٠١|٠٢|٠٣|٠٤|١١|١٢|١٣|١٤|١٥|١٦|١٧|١٨|١٩|٢١|٢٢|٢٣|٢٤|٢٥|٢٦|٢٧|٢٨|٢٩|٣١|٣٢|٣٣|٣٤|٣٥|٨٨)\\d\\d\\d\\d\\d$";

            fieldText = txtRegisterNationalID.Text;
            if (string.IsNullOrEmpty(fieldText) || string.IsNullOrWhiteSpace(fieldText))
            {
                txtRegisterNationalID.Error = Resources.GetString(Resource.String.driver_NationalID_required);
                if (formStatus)
                    formStatus = false;
            }
            else
            {
                // An empty or whitespace-only ID fails as required; anything else must match the
                // pattern above.
                isMatch = Regex.IsMatch(fieldText, nationalIDpattern, RegexOptions.IgnoreCase);
                if (!isMatch)
                {
                    txtRegisterNationalID.Error = Resources.GetString(Resource.String.driver_NationalID_invalid);
                    if (formStatus)
                        formStatus = false;
                }
            }



            // The dot is added only for this check and for the stored phone value, not for the SMS
            // request.
            fieldText = txtRegisterMobileNumberCountryCode.Text + "." + txtRegisterMobileNumber.Text;
            isMatch = Regex.IsMatch(fieldText, phoneNumberpattern, RegexOptions.IgnoreCase);
            if (!isMatch)
            {
                txtRegisterMobileNumber.Error = Resources.GetString(Resource.String.invalid_phone_detail);
                if (formStatus)
                    formStatus = false;
            }

            fieldText = txtRegisterDateofBirth.Text;
            try
            {
                // The birth date is optional: an empty field skips parsing and leaves dateofBirth
                // as it was. Text not in dd/MM/yyyy form, such as 2024-03-05, raises
                // FormatException and fails the form.
                if (!string.IsNullOrEmpty(fieldText) && !string.IsNullOrWhiteSpace(fieldText))
                {
                    dateofBirth = DateTime.ParseExact(fieldText, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
                txtRegisterDateofBirth.Error = Resources.GetString(Resource.String.invalid_dob_detail);
                if (formStatus)
                    formStatus = false;
            }
            catch (Exception)
            {
                txtRegisterDateofBirth.Error = Resources.GetString(Resource.String.invalid_dob_detail);
                if (formStatus)
                    formStatus = false;
            }
            return formStatus;
        }

        /// <summary>
        /// Checks both licence expiry dates, the plate, brand, model and year, and that a car photo
        /// was picked, marking each failure. An unexpected exception also returns false after
        /// showing the error.
        /// </summary>
        private bool isValidateVehichleDetailForm()
        {
            var formStatus = true;
            bool isMatch;
            string fieldText = null;
            // Three or four digits in ASCII or Arabic-Indic form, a hyphen, then two to five
            // Arabic letters, digits, Latin letters or spaces. For example 123-ABC matches, while
            // 12-ABC and 1234-ABCDEF do not.
            string plateNoPattern = "^[\\u0660-\\u06690-9]{3,4}-[\\u0621-\\u064A\\u0660-\\u0669a-zA-Z ]{2,5}$";
            string year = "^(?:(?:18|19|20|21|١٨|١٩|٢٠|٢١";
            string defaultYear = ")[\\u0660-\\u06690-9]{2})$";


            try
            {

                // The first two digits of the current year, such as '20' in 2025, are added as one
                // more allowed prefix unless that text already occurs in defaultYear. The final
                // pattern accepts four-digit years whose first two digits are 18, 19, 20 or 21 (or
                // their Arabic-Indic forms) or the added prefix, followed by any two digits. So
                // 2019 matches, while 1750 and 219 do not.
                var strDate = DateTime.Now.Year.ToString().Substring(0, 2);
                if (!defaultYear.Contains(strDate))
                {
                    year = year + "|" + strDate;
                }
                string yearPattern = year + defaultYear;

                // Both expiry dates are required and must parse as dd/MM/yyyy; the parsed values
                // go into carLicenseExpireDate and driverLicenseExpireDate.
                fieldText = txtRegisterCarLicenseExpireDate.Text;
                if (string.IsNullOrEmpty(fieldText) || string.IsNullOrWhiteSpace(fieldText))
                {
                    txtRegisterCarLicenseExpireDate.Error = Resources.GetString(Resource.String.license_expire_date_required);
                    if (formStatus)
                        formStatus = false;
                }
                else if (!string.IsNullOrEmpty(fieldText) && !string.IsNullOrWhiteSpace(fieldText))
                {
                    try
                    {
                        carLicenseExpireDate = DateTime.ParseExact(fieldText, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        txtRegisterCarLicenseExpireDate.Error = Resources.GetString(Resource.String.license_expire_date_invalid);
                        if (formStatus)
                            formStatus = false;
                    }
                    catch (Exception)
                    {
                        txtRegisterCarLicenseExpireDate.Error = Resources.GetString(Resource.String.license_expire_date_invalid);
                        if (formStatus)
                            formStatus = false;
                    }
                }

                fieldText = txtRegisterDriverLicenseExpireDate.Text;
                if (string.IsNullOrEmpty(fieldText) || string.IsNullOrWhiteSpace(fieldText))
                {
                    txtRegisterDriverLicenseExpireDate.Error = Resources.GetString(Resource.String.driver_license_expire_date_required);
                    if (formStatus)
                        formStatus = false;
                }
                else if (!string.IsNullOrEmpty(fieldText) && !string.IsNullOrWhiteSpace(fieldText))
                {
                    try
                    {
                        driverLicenseExpireDate = DateTime.ParseExact(fieldText, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        txtRegisterDriverLicenseExpireDate.Error = Resources.GetString(Resource.String.driver_license_expire_date_invalid);
                        if (formStatus)
                            formStatus = false;
                    }
                    catch (Exception)
                    {
                        txtRegisterDriverLicenseExpireDate.Error = Resources.GetString(Resource.String.driver_license_expire_date_invalid);
                        if (formStatus)
                            formStatus = false;
                    }
                }

                // The plate is required and must match plateNoPattern; brand and model only need
                // to be non-blank.
                fieldText = txtRegisterVehiclePlateNo.Text;
                if (string.IsNullOrEmpty(fieldText) || string.IsNullOrWhiteSpace(fieldText))
                {
                    txtRegisterVehiclePlateNo.Error = Resources.GetString(Resource.String.plateno_required);
                    if (formStatus)
                        formStatus = false;
                }
                else
                {
                    isMatch = Regex.IsMatch(fieldText, plateNoPattern, RegexOptions.IgnoreCase);
                    if (!isMatch)
                    {
                        txtRegisterVehiclePlateNo.Error = Resources.GetString(Resource.String.Invalid_plateno);
                        if (formStatus)
                            formStatus = false;
                    }
                }

                fieldText = txtRegisterVehicleBrand.Text;
                if (string.IsNullOrEmpty(fieldText) || string.IsNullOrWhiteSpace(fieldText))
                {
                    txtRegisterVehicleBrand.Error = Resources.GetString(Resource.String.brand_required);
                    if (formStatus)
                        formStatus = false;
                }


                fieldText = txtRegisterVehicleModel.Text;
                if (string.IsNullOrEmpty(fieldText) || string.IsNullOrWhiteSpace(fieldText))
                {
                    txtRegisterVehicleModel.Error = Resources.GetString(Resource.String.model_required);
                    if (formStatus)
                        formStatus = false;
                }

                fieldText = txtRegisterVehicleYear.Text;
                if (string.IsNullOrEmpty(fieldText) || string.IsNullOrWhiteSpace(fieldText))
                {
                    txtRegisterVehicleYear.Error = Resources.GetString(Resource.String.year_required);
                    if (formStatus)
                        formStatus = false;
                }
                else
                {
                    // Matching ignores case, which has no effect on digits.
                    isMatch = Regex.IsMatch(fieldText, yearPattern, RegexOptions.IgnoreCase);
                    if (!isMatch)
                    {
                        txtRegisterVehicleYear.Error = Resources.GetString(Resource.String.invalid_year);
                        if (formStatus)
                            formStatus = false;
                    }
                }


                // The car photo belongs to this step; its flag comes from OnActivityResult.
                if (!carFileUploaded)
                {
                    Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.carfile_required), Snackbar.LengthShort).Show();
                    if (formStatus)
                        formStatus = false;
                }

            }
            catch (System.Exception ex)
            {
                // Any unexpected error fails the whole form, whatever the individual checks found.
                formStatus = false;
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }


            return formStatus;
        }

        /// <summary>
        /// Requires both sides of the ID card to have been picked; each missing side shows its own
        /// snackbar.
        /// </summary>
        private bool isValidDriverIdForm()
        {
            var formStatus = true;

            if (!driverIDFrontFileUploaded)
            {
                Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.driver_idfront_required), Snackbar.LengthShort).Show();
                if (formStatus)
                    formStatus = false;
            }

            if (!driverIDBackFileUploaded)
            {
                Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.driver_idback_required), Snackbar.LengthShort).Show();
                if (formStatus)
                    formStatus = false;
            }
            return formStatus;
        }

        /// <summary>
        /// Requires both sides of the driver licence.
        /// </summary>
        private bool isValidDriverLicenseForm()
        {
            var formStatus = true;
            if (!driverLicenseFrontFileUploaded)
            {
                Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.driver_license_front_required), Snackbar.LengthShort).Show();
                if (formStatus)
                    formStatus = false;
            }
            if (!driverLicenseBackFileUploaded)
            {
                Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.driver_license_back_required), Snackbar.LengthShort).Show();
                if (formStatus)
                    formStatus = false;
            }

            return formStatus;
        }


        /// <summary>
        /// Requires both sides of the car licence.
        /// </summary>
        private bool isValidCarLicenseForm()
        {
            var formStatus = true;
            if (!carLicenseFrontFileUploaded)
            {
                Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.car_license_front_required), Snackbar.LengthShort).Show();
                if (formStatus)
                    formStatus = false;
            }

            if (!carLicenseBackFileUploaded)
            {
                Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.car_license_back_required), Snackbar.LengthShort).Show();
                if (formStatus)
                    formStatus = false;
            }

            return formStatus;
        }

        /// <summary>
        /// Requires the technical validity image.
        /// </summary>
        private bool isValidCarTechnicalValidityForm()
        {
            var formStatus = true;
            if (!carTechnicalValidityFileUploaded)
            {
                Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.car_technical_validity_required), Snackbar.LengthShort).Show();
                if (formStatus)
                    formStatus = false;
            }
            return formStatus;
        }

        /// <summary>
        /// Requires the drug detection image.
        /// </summary>
        private bool isValidDriverDrugDetectionForm()
        {
            var formStatus = true;
            if (!driverDrugDetectionFileUploaded)
            {
                Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.driver_drug_detection_required), Snackbar.LengthShort).Show();
                if (formStatus)
                    formStatus = false;
            }
            return formStatus;
        }

        /// <summary>
        /// Does nothing until CodeSent has stored a verification id, so a press before the SMS was
        /// sent is ignored.
        /// </summary>
        private void RegisterSubmitPhoneBtn_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(mVerificationId) && !string.IsNullOrWhiteSpace(mVerificationId))
            {
                VerifyOTPCode();
            }
        }

        /// <summary>
        /// Asks Firebase to send the SMS again to the same code-plus-number text, passing the saved
        /// resend token. Callbacks are created here only when none exist yet, so the stored
        /// handlers keep receiving the answer.
        /// </summary>
        private void RegisterResendOTPCodeBtn_Click(object sender, EventArgs e)
        {
            if (!CheckRequiredPermission())
            {
                return;
            }
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.error), Resources.GetString(Resource.String.no_internet_message));
                return;
            }
            var phoneNumber = txtRegisterMobileNumberCountryCode.Text + txtRegisterMobileNumber.Text;
            if (phoneAuthCallbacks == null)
                InitPhoneAuthCallback();
            PhoneAuthProvider.Instance.VerifyPhoneNumber(phoneNumber, 60, TimeUnit.Seconds, this, phoneAuthCallbacks, mResendToken);
        }

        /// <summary>
        /// Requests all five permissions when any of them is missing (storage write only before
        /// Android 11, which never grants it), and returns false so the caller stops.
        /// </summary>
        bool CheckRequiredPermission()
        {
            bool permissionPresent = false;
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) != Permission.Granted || (Build.VERSION.SdkInt < BuildVersionCodes.R && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted) || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadContacts) != Permission.Granted)
            {
                permissionPresent = false;
                // The request is asynchronous: the answer comes to OnRequestPermissionsResult
                // after this method has already returned false.
                RequestPermissions(permissionGroupLocation, requestLocationId);
            }
            else
            {
                permissionPresent = true;
            }
            return permissionPresent;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

                if (requestCode == requestLocationId)
                {
                    // After the prompt, a denial of any one of the five (storage write only
                    // before Android 11) shows the permission-required message.
                    if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadContacts) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) != Permission.Granted || (Build.VERSION.SdkInt < BuildVersionCodes.R && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted))
                    {
                        UtilityHelper.ShowError(errorTitle, Resources.GetString(Resource.String.driver_permission_required), Resources.GetString(Resource.String.driver_permission_btn), this);
                    }

                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return;
            }
        }

        private void ImgRegisterUpdateProfile_Click(object sender, EventArgs e)
        {
            // The profile and car photos open only from their preview images; the document slots
            // below each have a button and a preview.
            ChooseImage(PROFILE_IMAGE_REQUSET);
        }
        private void ImgRegisterCarPhoto_Click(object sender, EventArgs e)
        {
            ChooseImage(CAR_IMAGE_REQUSET);
        }

        private void RegisterDriverDrugDetectionBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERDRUGDETECTION_IMAGE_REQUSET);
        }

        private void RegisterCarTechnicalValidityBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(CARTECHNICALVALIDATY_IMAGE_REQUSET);
        }

        private void RegisterCarLicenseBackBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(CARLICENSEBACK_IMAGE_REQUSET);
        }

        private void RegisterCarLicenseFrontBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(CARLICENSEFRONT_IMAGE_REQUSET);
        }

        private void RegisterDriverLicenseBackBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERLICENSEBACK_IMAGE_REQUSET);
        }

        private void RegisterDriverLicenseFrontBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERLICENSEFRONT_IMAGE_REQUSET);
        }

        private void RegisterDriverIDBackBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERIDBACK_IMAGE_REQUSET);
        }

        private void RegisterDriverIDFrontBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERIDFRONT_IMAGE_REQUSET);
        }

        private void ImgRegisterDriverDrugDetection_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERDRUGDETECTION_IMAGE_REQUSET);
        }

        private void ImgRegisterCarTechnicalValidity_Click(object sender, EventArgs e)
        {
            ChooseImage(CARTECHNICALVALIDATY_IMAGE_REQUSET);
        }

        private void ImgRegisterCarLicenseBack_Click(object sender, EventArgs e)
        {
            ChooseImage(CARLICENSEBACK_IMAGE_REQUSET);
        }

        private void ImgRegisterCarLicenseFront_Click(object sender, EventArgs e)
        {
            ChooseImage(CARLICENSEFRONT_IMAGE_REQUSET);
        }

        private void ImgRegisterDriverLicenseBack_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERLICENSEBACK_IMAGE_REQUSET);
        }

        private void ImgRegisterDriverLicenseFront_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERLICENSEFRONT_IMAGE_REQUSET);
        }

        private void ImgRegisterDriverIDBack_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERIDBACK_IMAGE_REQUSET);
        }

        private void ImgRegisterDriverIDFront_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERIDFRONT_IMAGE_REQUSET);
        }

        /// <summary>
        /// Opens the system chooser for any image content under the slot's request code, so
        /// OnActivityResult knows which slot to fill. When a permission is missing it only triggers
        /// the permission prompt and returns, so the driver has to tap again after granting.
        /// </summary>
        private void ChooseImage(int requestId)
        {
            try
            {
                string selectPictureTxt = Resources.GetString(Resource.String.select_picture);

                if (!CheckRequiredPermission())
                {
                    return;
                }

                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Android.Content.Intent.ActionGetContent);
                // The chooser title comes from the select_picture string read above.
                StartActivityForResult(Android.Content.Intent.CreateChooser(intent, selectPictureTxt), requestId);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }

        }

        #endregion

        #region Firebase
        /// <summary>
        /// Gets the database from AppDataHelper, the default auth and storage instances, and the
        /// storage root reference under which each upload is placed, per user id.
        /// </summary>
        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                storage = FirebaseStorage.Instance;
                storageRef = storage.GetReferenceFromUrl("gs://your-project-id.appspot.com");
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Uploads the picked file to the storage root, then the user's uid, then
        /// images/ProfileImage/ and a new GUID, so repeated uploads never share a path. On upload
        /// success it asks for the download URL. When that URL arrives, it closes the progress
        /// dialog, stores the URL, sets profileFileSaved, shows a snackbar and calls
        /// SaveDriverInfo. An upload failure closes the dialog and shows a snackbar. A null
        /// CurrentUser makes the Uid read throw into the catch.
        /// </summary>
        public void UploadProfileImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string driverID = string.Empty;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    driverID = firebaseAuth.CurrentUser.Uid;
                    StorageReference ImagesRef;
                    ImagesRef = storageRef.Child(driverID);
                    StorageReference imageRef = ImagesRef.Child("images/ProfileImage/" + Guid.NewGuid().ToString());
                    ShowProgressDialogue();

                    // Both outcomes of the PutFile task go to the same listener object, which
                    // raises Successful or Failure.
                    imageRef.PutFile(filePath).AddOnFailureListener(driverImageCompletionListener).AddOnSuccessListener(driverImageCompletionListener);

                    driverImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            // The download URL comes from a second asynchronous task, reported to
                            // the slot's DownLoadUrl listener.
                            imageRef.GetDownloadUrl().AddOnSuccessListener(driverImageDownLoadUrlListener);
                        }
                    };

                    driverImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_profile_failure), Snackbar.LengthShort).Show();
                    };


                    driverImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            profileFileSaved = true;
                            // successResult holds the URL object; Convert.ToString turns it into
                            // text.
                            profileFileDownLoadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_profile_success_msg), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same chain as UploadProfileImageToStore for the car photo, stored under images/CarImage/
        /// and ending in carFileSaved, carFileDownloadUrl and a call to SaveDriverInfo.
        /// </summary>
        public void UploadCarImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string driverID = string.Empty;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    driverID = firebaseAuth.CurrentUser.Uid;
                    StorageReference ImagesRef;
                    ImagesRef = storageRef.Child(driverID);
                    StorageReference imageRef = ImagesRef.Child("images/CarImage/" + Guid.NewGuid().ToString());
                    ShowProgressDialogue();

                    imageRef.PutFile(filePath).AddOnFailureListener(carImageCompletionListener).AddOnSuccessListener(carImageCompletionListener);

                    carImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(carImageDownLoadUrlListener);
                        }
                    };

                    carImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_car_failure), Snackbar.LengthShort).Show();
                    };


                    carImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            carFileSaved = true;
                            carFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_car_success_msg), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same chain for the ID card front, under images/DriverIDFrontImage/, setting
        /// driverIDFrontFileSaved and its URL.
        /// </summary>
        public void UploadDriverIDFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string driverID = string.Empty;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    driverID = firebaseAuth.CurrentUser.Uid;
                    StorageReference ImagesRef;
                    ImagesRef = storageRef.Child(driverID);
                    StorageReference imageRef = ImagesRef.Child("images/DriverIDFrontImage/" + Guid.NewGuid().ToString());
                    ShowProgressDialogue();

                    imageRef.PutFile(filePath).AddOnFailureListener(driverIDFrontImageCompletionListener).AddOnSuccessListener(driverIDFrontImageCompletionListener);

                    driverIDFrontImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(driverIDFrontImageDownLoadUrlListener);
                        }
                    };

                    driverIDFrontImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_driverIDFront_failure), Snackbar.LengthShort).Show();
                    };


                    driverIDFrontImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            driverIDFrontFileSaved = true;
                            driverIDFrontFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_driverIDFront_success_msg), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same chain for the ID card back, under images/DriverIDBackImage/, setting
        /// driverIDBackFileSaved and its URL.
        /// </summary>
        public void UploadDriverIDBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string driverID = string.Empty;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    driverID = firebaseAuth.CurrentUser.Uid;
                    StorageReference ImagesRef;
                    ImagesRef = storageRef.Child(driverID);
                    StorageReference imageRef = ImagesRef.Child("images/DriverIDBackImage/" + Guid.NewGuid().ToString());
                    ShowProgressDialogue();

                    imageRef.PutFile(filePath).AddOnFailureListener(driverIDBackImageCompletionListener).AddOnSuccessListener(driverIDBackImageCompletionListener);

                    driverIDBackImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(driverIDBackImageDownLoadUrlListener);
                        }
                    };

                    driverIDBackImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_driverIDBack_failure), Snackbar.LengthShort).Show();
                    };


                    driverIDBackImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            driverIDBackFileSaved = true;
                            driverIDBackFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_driverIDBack_success_msg), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same chain for the driver licence front, under images/DriverLicenseFrontImage/, setting
        /// driverLicenseFrontFileSaved and its URL.
        /// </summary>
        public void UploadDriverLicenseFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string driverID = string.Empty;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    driverID = firebaseAuth.CurrentUser.Uid;
                    StorageReference ImagesRef;
                    ImagesRef = storageRef.Child(driverID);
                    StorageReference imageRef = ImagesRef.Child("images/DriverLicenseFrontImage/" + Guid.NewGuid().ToString());
                    ShowProgressDialogue();

                    imageRef.PutFile(filePath).AddOnFailureListener(driverLicenseFrontImageCompletionListener).AddOnSuccessListener(driverLicenseFrontImageCompletionListener);

                    driverLicenseFrontImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(driverLicenseFrontImageDownLoadUrlListener);
                        }
                    };

                    driverLicenseFrontImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_driver_license_failure), Snackbar.LengthShort).Show();
                    };


                    driverLicenseFrontImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            driverLicenseFrontFileSaved = true;
                            driverLicenseFrontFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_driver_license_success_msg), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Same chain for the driver licence back, under the folder images/driverLicenseBackImage/
        /// as written, setting driverLicenseBackFileSaved and its URL.
        /// </summary>
        public void UploadDriverLicenseBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string driverID = string.Empty;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    driverID = firebaseAuth.CurrentUser.Uid;
                    StorageReference ImagesRef;
                    ImagesRef = storageRef.Child(driverID);
                    StorageReference imageRef = ImagesRef.Child("images/driverLicenseBackImage/" + Guid.NewGuid().ToString());
                    ShowProgressDialogue();

                    imageRef.PutFile(filePath).AddOnFailureListener(driverLicenseBackImageCompletionListener).AddOnSuccessListener(driverLicenseBackImageCompletionListener);

                    driverLicenseBackImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(driverLicenseBackImageDownLoadUrlListener);
                        }
                    };

                    driverLicenseBackImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_driver_licenseBack_failure), Snackbar.LengthShort).Show();
                    };


                    driverLicenseBackImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            driverLicenseBackFileSaved = true;
                            driverLicenseBackFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_driver_licenseBack_success_msg), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same chain for the car licence front, under images/CarLicenseFrontImage/, setting
        /// carLicenseFrontFileSaved and its URL.
        /// </summary>
        public void UploadCarLicenseFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string driverID = string.Empty;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    driverID = firebaseAuth.CurrentUser.Uid;
                    StorageReference ImagesRef;
                    ImagesRef = storageRef.Child(driverID);
                    StorageReference imageRef = ImagesRef.Child("images/CarLicenseFrontImage/" + Guid.NewGuid().ToString());
                    ShowProgressDialogue();

                    imageRef.PutFile(filePath).AddOnFailureListener(carLicenseFrontImageCompletionListener).AddOnSuccessListener(carLicenseFrontImageCompletionListener);

                    carLicenseFrontImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(carLicenseFrontImageDownLoadUrlListener);
                        }
                    };

                    carLicenseFrontImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_car_license_failure), Snackbar.LengthShort).Show();
                    };


                    carLicenseFrontImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            carLicenseFrontFileSaved = true;
                            carLicenseFrontFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_car_license_success_msg), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same chain for the car licence back, under images/CarLicenseBackImage/, setting
        /// carLicenseBackFileSaved and its URL.
        /// </summary>
        public void UploadCarLicenseBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string driverID = string.Empty;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    driverID = firebaseAuth.CurrentUser.Uid;
                    StorageReference ImagesRef;
                    ImagesRef = storageRef.Child(driverID);
                    StorageReference imageRef = ImagesRef.Child("images/CarLicenseBackImage/" + Guid.NewGuid().ToString());
                    ShowProgressDialogue();

                    imageRef.PutFile(filePath).AddOnFailureListener(carLicenseBackImageCompletionListener).AddOnSuccessListener(carLicenseBackImageCompletionListener);

                    carLicenseBackImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(carLicenseBackImageDownLoadUrlListener);
                        }
                    };

                    carLicenseBackImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_car_licenseBack_failure), Snackbar.LengthShort).Show();
                    };


                    carLicenseBackImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            carLicenseBackFileSaved = true;
                            carLicenseBackFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_car_licenseBack_success_msg), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same chain for the technical validity image, under images/CarTechnicalValidityImage/,
        /// setting carTechnicalValidityFileSaved and its URL.
        /// </summary>
        public void UploadCarTechnicalValidityImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string driverID = string.Empty;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    driverID = firebaseAuth.CurrentUser.Uid;
                    StorageReference ImagesRef;
                    ImagesRef = storageRef.Child(driverID);
                    StorageReference imageRef = ImagesRef.Child("images/CarTechnicalValidityImage/" + Guid.NewGuid().ToString());
                    ShowProgressDialogue();

                    imageRef.PutFile(filePath).AddOnFailureListener(carTechnicalValidityImageCompletionListener).AddOnSuccessListener(carTechnicalValidityImageCompletionListener);

                    carTechnicalValidityImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(carTechnicalValidityImageDownLoadUrlListener);
                        }
                    };

                    carTechnicalValidityImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_car_technical_validity_failure), Snackbar.LengthShort).Show();
                    };


                    carTechnicalValidityImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            carTechnicalValidityFileSaved = true;
                            carTechnicalValidityFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_car_technical_validity_success_msg), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same chain for the drug detection image, under images/DriverDrugDetectionImage/, setting
        /// driverDrugDetectionFileSaved and its URL.
        /// </summary>
        public void UploadDriverDrugDetectionImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string driverID = string.Empty;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    driverID = firebaseAuth.CurrentUser.Uid;
                    StorageReference ImagesRef;
                    ImagesRef = storageRef.Child(driverID);
                    StorageReference imageRef = ImagesRef.Child("images/DriverDrugDetectionImage/" + Guid.NewGuid().ToString());
                    ShowProgressDialogue();

                    imageRef.PutFile(filePath).AddOnFailureListener(driverDrugDetectionImageCompletionListener).AddOnSuccessListener(driverDrugDetectionImageCompletionListener);

                    driverDrugDetectionImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(driverDrugDetectionImageDownLoadUrlListener);
                        }
                    };

                    driverDrugDetectionImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_driver_drug_detection_failure), Snackbar.LengthShort).Show();
                    };


                    driverDrugDetectionImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            driverDrugDetectionFileSaved = true;
                            driverDrugDetectionFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutRegisterAccountRootView, Resources.GetString(Resource.String.upload_driver_drug_detection_success_msg), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Creates the Firebase e-mail account from the typed e-mail and password after the
        /// permission and connection checks. A missing permission or connection stops here before
        /// any progress dialog opens. Success leads to TaskCompletionListener_Success. Failure
        /// leads to TaskCompletionListener_Failure, which shows Firebase's message, for example
        /// when the e-mail is already in use.
        /// </summary>
        public void CreateUserWithEmailAndPassword()
        {
            try
            {
                if (!CheckRequiredPermission())
                {
                    return;
                }
                if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
                {
                    ShowError(Resources.GetString(Resource.String.error), Resources.GetString(Resource.String.no_internet_message));
                    return;
                }

                string inputEmail = txtRegisterEmail.Text;
                string inputPassword = txtRegisterPassword.Text;

                // A new listener for each attempt, so SaveDriverInfo runs once per success.
                registerTaskCompletionListener = new TaskCompletionListeners();
                registerTaskCompletionListener.Successful += TaskCompletionListener_Success;
                registerTaskCompletionListener.Failure += TaskCompletionListener_Failure;
                ShowProgressDialogue();

                // The overloads that take an activity remove their listeners when this activity
                // stops.
                firebaseAuth.CreateUserWithEmailAndPassword(inputEmail, inputPassword).AddOnSuccessListener(this, registerTaskCompletionListener).AddOnFailureListener(this, registerTaskCompletionListener);

            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "CreateUserWithEmailAndPassword");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// SaveDriverInfo closes the progress dialog and writes the record only if every required
        /// document image is already picked. At the essential step that holds only if the driver
        /// came back from a later step. Otherwise its only effect is the closed dialog. Then, while
        /// still on the essential step, the wizard continues through ContinueEssentialInfo.
        /// </summary>
        void TaskCompletionListener_Success(object sender, EventArgs e)
        {
            SaveDriverInfo();
            if (currentView == Helpers.RegisterView.EssentialInfoView)
                ContinueEssentialInfo();
        }

        /// <summary>
        /// Starts one Storage upload for each image that was picked and still has a Uri, in a fixed
        /// order and without waiting for earlier ones. Each upload opens its own progress dialog
        /// and, once its URL arrives, calls SaveDriverInfo by itself.
        /// </summary>
        private void UploadImagesToStorage()
        {
            try
            {
                if (this.profileFileUploaded && this.profileFilePath != null)
                {
                    UploadProfileImageToStore(this.profileFilePath);
                }
                if (this.driverIDFrontFileUploaded && this.driverIDFrontFilePath != null)
                {
                    UploadDriverIDFrontImageToStore(this.driverIDFrontFilePath);
                }

                if (this.driverIDBackFileUploaded && this.driverIDBackFilePath != null)
                {
                    UploadDriverIDBackImageToStore(this.driverIDBackFilePath);
                }

                if (this.driverLicenseFrontFileUploaded && this.driverLicenseFrontFilePath != null)
                {
                    UploadDriverLicenseFrontImageToStore(this.driverLicenseFrontFilePath);
                }

                if (this.driverLicenseBackFileUploaded && this.driverLicenseBackFilePath != null)
                {
                    UploadDriverLicenseBackImageToStore(this.driverLicenseBackFilePath);
                }
                if (this.carLicenseFrontFileUploaded && this.carLicenseFrontFilePath != null)
                {
                    UploadCarLicenseFrontImageToStore(this.carLicenseFrontFilePath);
                }
                if (this.carLicenseBackFileUploaded && this.carLicenseBackFilePath != null)
                {
                    UploadCarLicenseBackImageToStore(this.carLicenseBackFilePath);
                }
                if (this.carFileUploaded && this.carFilePath != null)
                {
                    UploadCarImageToStore(this.carFilePath);
                }
                if (this.carTechnicalValidityFileUploaded && this.carTechnicalValidityFilePath != null)
                {
                    UploadCarTechnicalValidityImageToStore(this.carTechnicalValidityFilePath);
                }
                if (this.driverDrugDetectionFileUploaded && this.driverDrugDetectionFilePath != null)
                {
                    UploadDriverDrugDetectionImageToStore(this.driverDrugDetectionFilePath);
                }
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "uploadImagesToStorage");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Entry point for every path that may finish registration. It closes any progress dialog
        /// first, so a stop on the permission or connection check leaves no blocking dialog. It
        /// then calls SaveDriverInfoToDB, which decides whether there is enough data to save.
        /// </summary>
        private void SaveDriverInfo()
        {
            try
            {
                CloseProgressDialogue();
                if (!CheckRequiredPermission())
                {
                    return;
                }
                if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
                {
                    ShowError(Resources.GetString(Resource.String.error), Resources.GetString(Resource.String.no_internet_message));
                    return;
                }
                SaveDriverInfoToDB();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "SaveDriverInfo");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Shows the task's exception message in a snackbar, or the generic register_failure text
        /// when the listener has none. The progress dialog is closed first so the driver can try
        /// again.
        /// </summary>
        void TaskCompletionListener_Failure(object sender, EventArgs e)
        {
            string errorMessage = Resources.GetString(Resource.String.register_failure);
            try
            {
                CloseProgressDialogue();
                if (((sender is TaskCompletionListeners) && (sender as TaskCompletionListeners).failureException != null))
                {
                    errorMessage = (sender as TaskCompletionListeners).failureException.Message;
                }
                Snackbar.Make(this.layoutRegisterAccountRootView, errorMessage, Snackbar.LengthShort).Show();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "TaskCompletionListener_Failure");
                }
                Crashes.TrackError(ex, errorProperties);
            }

        }

        /// <summary>
        /// Writes the registration only when all nine required document images have been picked and
        /// a signed-in Firebase user has a uid; otherwise it returns without a message, so early
        /// calls from the sign-up handlers write nothing. It copies form fields and stored values
        /// into CurrentDriverModel and hands the model to DriverDetailEventListener.Create. It then
        /// saves the model locally through AppDataHelper and opens MainActivity, which closes this
        /// activity.
        /// </summary>
        private void SaveDriverInfoToDB()
        {
            try
            {
                if (!CheckRequiredPermission())
                {
                    return;
                }
                if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
                {
                    ShowError(Resources.GetString(Resource.String.error), Resources.GetString(Resource.String.no_internet_message));
                    return;
                }

                // The profile photo is not part of this guard, so a driver without one is still
                // saved.
                if (carFileUploaded && driverIDFrontFileUploaded && driverIDBackFileUploaded && driverLicenseFrontFileUploaded && driverLicenseBackFileUploaded && carLicenseFrontFileUploaded && carLicenseBackFileUploaded && carTechnicalValidityFileUploaded && driverDrugDetectionFileUploaded && firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser?.Uid))
                {

                    // Uid of whichever account is signed in now: the e-mail account, the Google or
                    // Facebook account, or the phone account.
                    CurrentDriverModel.UID = firebaseAuth.CurrentUser.Uid;
                    CurrentDriverModel.FullName = txtRegisterFullName.Text;
                    CurrentDriverModel.Email = txtRegisterEmail.Text;
                    // Stored with a dot between code and number, for example '+20.1001234567', the
                    // same form the personal-step pattern checks; the SMS request uses the number
                    // without the dot.
                    CurrentDriverModel.Phone = txtRegisterMobileNumberCountryCode.Text + "." + txtRegisterMobileNumber.Text;
                    CurrentDriverModel.BirthDate = dateofBirth;
                    CurrentDriverModel.Country = txtRegisterCountry.Text;
                    // Creation time is taken in UTC each time the model is built.
                    CurrentDriverModel.CreatedOn = DateTime.UtcNow;

                    // Set only when the country came from the picker; a country name typed by hand
                    // carries no code.
                    if (currentSelectedCountry != null)
                    {
                        CurrentDriverModel.CountryCode = currentSelectedCountry.Code;
                    }

                    if (!string.IsNullOrEmpty(CurrentSelectedState))
                    {
                        CurrentDriverModel.State = CurrentSelectedState;
                    }

                    CurrentDriverModel.Address = txtRegisterAddress.Text;

                    CurrentDriverModel.SigninMethod = sigininMethod;
                    CurrentDriverModel.VehicleBrand = txtRegisterVehicleBrand.Text;
                    CurrentDriverModel.VehicleModel = txtRegisterVehicleModel.Text;
                    // Null when no colour was picked, since no step requires one.
                    CurrentDriverModel.VehicleColor = txtRegisterVehicleColor;
                    // The year pattern accepts ASCII and Arabic-Indic digits; each counts by its
                    // numeric value.
                    CurrentDriverModel.VehicleYear = txtRegisterVehicleYear.Text.Aggregate(0, (year, digit) => year * 10 + (int)char.GetNumericValue(digit));
                    CurrentDriverModel.CarPlatNo = txtRegisterVehiclePlateNo.Text;
                    CurrentDriverModel.NationalId = txtRegisterNationalID.Text;
                    CurrentDriverModel.CarLicenseCardExpireDate = carLicenseExpireDate;
                    CurrentDriverModel.DriverLicenseCardExpireDate = driverLicenseExpireDate;
                    // A new driver code from StringUtil.RandomPassword each time this method
                    // reaches this point.
                    CurrentDriverModel.DriverCode = StringUtil.RandomPassword();
                    CurrentDriverModel.ReferralDriverCode = ReferralDriverCode;
                    CurrentDriverModel.ReferralDriverID = ReferralDriverID;

                    // The model's Url fields receive the Base64 text of each picked image, not a
                    // Storage download URL; each is set only when its image was picked and
                    // encoded.
                    if (profileFileUploaded && !string.IsNullOrEmpty(profileFileBase64))
                    {
                        CurrentDriverModel.ProfileUrl = profileFileBase64;
                    }

                    if (carFileUploaded && !string.IsNullOrEmpty(carFileBase64))
                    {
                        CurrentDriverModel.CarUrl = carFileBase64;
                    }

                    if (driverIDFrontFileUploaded && !string.IsNullOrEmpty(driverIDFrontFileBase64))
                    {
                        CurrentDriverModel.DriverIDCardFrontUrl = driverIDFrontFileBase64;
                    }

                    if (driverIDBackFileUploaded && !string.IsNullOrEmpty(driverIDBackFileBase64))
                    {
                        CurrentDriverModel.DriverIDCardBackUrl = driverIDBackFileBase64;
                    }

                    if (driverLicenseFrontFileUploaded && !string.IsNullOrEmpty(driverLicenseFrontFileBase64))
                    {
                        CurrentDriverModel.DriverLicenseCardFrontUrl = driverLicenseFrontFileBase64;
                    }

                    if (driverLicenseBackFileUploaded && !string.IsNullOrEmpty(driverLicenseBackFileBase64))
                    {
                        CurrentDriverModel.DriverLicenseCardBackUrl = driverLicenseBackFileBase64;
                    }

                    if (carLicenseFrontFileUploaded && !string.IsNullOrEmpty(carLicenseFrontFileBase64))
                    {
                        CurrentDriverModel.CarLicenseCardFrontUrl = carLicenseFrontFileBase64;
                    }
                    if (carLicenseBackFileUploaded && !string.IsNullOrEmpty(carLicenseBackFileBase64))
                    {
                        CurrentDriverModel.CarLicenseCardBackUrl = carLicenseBackFileBase64;
                    }

                    if (carTechnicalValidityFileUploaded && !string.IsNullOrEmpty(carTechnicalValidityFileBase64))
                    {
                        CurrentDriverModel.CarTechnicalValidityUrl = carTechnicalValidityFileBase64;
                    }

                    if (driverDrugDetectionFileUploaded && !string.IsNullOrEmpty(driverDrugDetectionFileBase64))
                    {
                        CurrentDriverModel.DriverDrugDetectionUrl = driverDrugDetectionFileBase64;
                    }

                    // The FCM token from AppDataHelper is stored with the record.
                    CurrentDriverModel.FCMToken = AppDataHelper.GetFCMToken();

                    // The listener is created once and reused if this method runs again.
                    if (driverDetailEventListener == null)
                    {
                        driverDetailEventListener = new DriverDetailEventListener();
                    }
                    driverDetailEventListener.Create(CurrentDriverModel);
                    AppDataHelper.SaveDriverInfoLocal(CurrentDriverModel);
                    StartMainActivity();
                }

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "SaveDriverInfoToDB");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Finishing here removes the wizard from the back stack, so pressing back in MainActivity
        /// does not return to it.
        /// </summary>
        public void StartMainActivity()
        {
            StartActivity(typeof(MainActivity));
            this.Finish();
        }

        /// <summary>
        /// Sends the SMS check to the country code and number joined without a separator, with a
        /// 60-second timeout; '+20' and '1001234567' become '+201001234567'. New callbacks are
        /// created and stored on every call. The answer arrives as CodeSent, VerificationCompleted
        /// or VerificationFailed.
        /// </summary>
        private void ValidatePhoneNumber()
        {
            if (!CheckRequiredPermission())
            {
                return;
            }
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.error), Resources.GetString(Resource.String.no_internet_message));
                return;
            }
            var phoneNumber = txtRegisterMobileNumberCountryCode.Text + txtRegisterMobileNumber.Text;
            InitPhoneAuthCallback();
            PhoneAuthProvider.Instance.VerifyPhoneNumber(phoneNumber, 60, TimeUnit.Seconds, this, phoneAuthCallbacks);
        }

        /// <summary>
        /// Creates the callbacks object and subscribes the three phone-verification handlers to it.
        /// </summary>
        public void InitPhoneAuthCallback()
        {
            phoneAuthCallbacks = new PhoneAuthCallbacks();
            phoneAuthCallbacks.VerificationCompletedEvent += PhoneAuthCallbacks_VerificationCompleted;
            phoneAuthCallbacks.CodeSentEvent += PhoneAuthCallbacks_CodeSentEvent;
            phoneAuthCallbacks.VerificationFailedEvent += PhoneAuthCallbacks_VerificationFailedEvent;
        }

        /// <summary>
        /// Builds a credential from the stored verification id and the typed code. When either is
        /// empty it does nothing, and the driver stays on the verification screen.
        /// </summary>
        public void VerifyOTPCode()
        {
            var otpToken = txtRegisterAccVerfiyMobileOTPToken.Text;
            if (!string.IsNullOrEmpty(otpToken) && !string.IsNullOrWhiteSpace(otpToken) && !string.IsNullOrEmpty(mVerificationId) && !string.IsNullOrWhiteSpace(mVerificationId))
            {
                var credential = PhoneAuthProvider.GetCredential(mVerificationId, otpToken);
                SiginInWithPhone(credential);
            }
        }

        /// <summary>
        /// Shows Firebase's reason for the failure. The wizard stays on the drug detection step,
        /// because the verification layout only appears after CodeSent.
        /// </summary>
        void PhoneAuthCallbacks_VerificationFailedEvent(object sender, EventArgs e)
        {
            PhoneAuthCallbacks callbacks = null;
            if (sender is PhoneAuthCallbacks)
            {
                callbacks = (sender as PhoneAuthCallbacks);
                if (callbacks.VerficationException != null)
                {
                    ShowError(errorTitle, string.Format(ERROR_TEMPLATE, callbacks.VerficationException.Message));
                }
            }

        }

        /// <summary>
        /// Keeps the id that VerifyOTPCode needs and the token used for resending, then switches to
        /// the verification layout.
        /// </summary>
        void PhoneAuthCallbacks_CodeSentEvent(object sender, EventArgs e)
        {
            PhoneAuthCallbacks callbacks = null;
            if (sender is PhoneAuthCallbacks)
            {
                callbacks = (sender as PhoneAuthCallbacks);
                mResendToken = callbacks.mResendToken;
                mVerificationId = callbacks.mVerificationId;

                currentView = Helpers.RegisterView.PhoneVerfication;
                UpdateUI(currentView);
            }
        }

        /// <summary>
        /// Raised when Firebase verifies the number without the code being typed. SmsCode may be
        /// empty, as with instant verification, and then the OTP field is left as it is. A phone
        /// driver is signed in with the credential. Other drivers go straight to SaveDriverInfo
        /// with their current account.
        /// </summary>
        void PhoneAuthCallbacks_VerificationCompleted(object sender, EventArgs e)
        {
            PhoneAuthCallbacks callbacks = null;
            PhoneAuthCredential credentials = null;
            if (sender is PhoneAuthCallbacks)
            {
                callbacks = (sender as PhoneAuthCallbacks);
                credentials = callbacks.authCredential;
                isPhoneVerficationComplete = true;
                if (credentials != null && !string.IsNullOrEmpty(credentials.SmsCode))
                {
                    txtRegisterAccVerfiyMobileOTPToken.Text = credentials.SmsCode;
                }
                if (string.Compare(sigininMethod, "phone", true) == 0)
                {
                    SiginInWithPhone(credentials);
                }
                else
                {
                    SaveDriverInfo();
                }
            }
        }

        /// <summary>
        /// Both outcomes go to a fresh listener whose success handler calls SaveDriverInfo, so the
        /// final save runs under the uid of the account the phone was signed into or added to.
        /// </summary>
        private void SiginInWithPhone(PhoneAuthCredential credential)
        {
            try
            {
                registerTaskCompletionListener = new TaskCompletionListeners();
                registerTaskCompletionListener.Successful += TaskCompletionListener_PhoneSigninSuccess;
                registerTaskCompletionListener.Failure += TaskCompletionListener_Failure;
                ShowProgressDialogue();
                // Only a phone driver signs in with the phone; the others, already signed in,
                // have the verified phone added to their own account.
                (string.Compare(sigininMethod, "phone", true) == 0 ? firebaseAuth.SignInWithCredential(credential) : firebaseAuth.CurrentUser.UpdatePhoneNumber(credential))
                    .AddOnSuccessListener(registerTaskCompletionListener).AddOnFailureListener(registerTaskCompletionListener);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The phone step is the last one, so success goes straight to the save.
        /// </summary>
        void TaskCompletionListener_PhoneSigninSuccess(object sender, EventArgs e)
        {
            SaveDriverInfo();
        }

        /// <summary>
        /// Shows a one-button alert with the given title and text. The builder here is a local
        /// variable that hides the alert field, so showing an error never changes the progress
        /// dialog's references. A progress dialog already up stays up underneath.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string okTxt = Resources.GetString(Resource.String.error_OK);
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(okTxt, (senderAlert, args) =>
                {
                    // Tapping OK disposes the builder; the dialog itself closes on the button
                    // press.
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

        /// <summary>
        /// Shows the non-cancellable progress layout and keeps both builder and dialog in fields. A
        /// second call before CloseProgressDialogue replaces both, and CloseProgressDialogue then
        /// dismisses only the newest dialog.
        /// </summary>
        private void ShowProgressDialogue()
        {
            alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.progress);
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }

        /// <summary>
        /// Does nothing when no dialog was recorded; otherwise it dismisses the dialog and clears
        /// both fields, so a second call in a row is a no-op.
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

        #endregion

        #region GooglePlayService

        /// <summary>
        /// Keeps the account for SetGoogleUI and signs in to Firebase with a Google credential
        /// built from the account's ID token and no access token.
        /// </summary>
        private void SiginInWithGoogle(GoogleSignInAccount account)
        {
            try
            {
                googleAccount = account;
                AuthCredential credential = GoogleAuthProvider.GetCredential(account.IdToken, null);
                registerTaskCompletionListener = new TaskCompletionListeners();
                registerTaskCompletionListener.Successful += TaskCompletionListener_OnGoogleSignInSuccess;
                registerTaskCompletionListener.Failure += TaskCompletionListener_Failure;
                ShowProgressDialogue();
                firebaseAuth.SignInWithCredential(credential).AddOnSuccessListener(registerTaskCompletionListener).AddOnFailureListener(registerTaskCompletionListener);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// On a result, it fills in and locks name and e-mail, hides the password boxes and shows
        /// the essential step. Because sigininMethod is not Email, Continue on that step skips
        /// account creation.
        /// </summary>
        void TaskCompletionListener_OnGoogleSignInSuccess(object sender, EventArgs e)
        {
            try
            {
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).successResult != null)
                {
                    CloseProgressDialogue();
                    SetGoogleUI(googleAccount);
                    currentView = Helpers.RegisterView.EssentialInfoView;
                    UpdateUI(currentView);
                }

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Hiding both the boxes and their layouts is what makes isValidateEssentialInfoForm skip
        /// the password rule, since that check reads txtRegisterPassword.Visibility.
        /// </summary>
        private void SetGoogleUI(GoogleSignInAccount account)
        {
            txtRegisterFullName.Text = account.DisplayName;
            txtRegisterFullName.Enabled = false;
            txtRegisterEmail.Text = account.Email;
            txtRegisterEmail.Enabled = false;

            txtRegisterPassword.Visibility = txtRegisterPasswordLayout.Visibility = ViewStates.Gone;
            txtRegisterConfirmPassword.Visibility = txtRegisterConfirmPasswordLayout.Visibility = ViewStates.Gone;
        }

        #endregion

        #region Facebook
        /// <summary>
        /// Called by the Facebook SDK when login fails. It shows the SDK's message through
        /// error_unknown_with_detail, or the plain error text when there is none.
        /// </summary>
        public void OnError(Xamarin.Facebook.FacebookException error)
        {
            string errorMessage = Resources.GetString(Resource.String.error);
            try
            {
                if (error != null && !string.IsNullOrEmpty(error.Message))
                {
                    errorMessage = string.Format(Resources.GetString(Resource.String.error_unknown_with_detail), error.Message);
                }
                ShowError(errorTitle, errorMessage);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Exchanges the Facebook access token for a Firebase credential and signs in. No progress
        /// dialog is opened here, so the CloseProgressDialogue in the success handler has nothing
        /// to dismiss.
        /// </summary>
        public void OnSuccess(Java.Lang.Object result)
        {
            try
            {
                LoginResult loginResult = result as LoginResult;
                var credential = FacebookAuthProvider.GetCredential(loginResult.AccessToken.Token);
                registerTaskCompletionListener = new TaskCompletionListeners();
                registerTaskCompletionListener.Successful += TaskCompletionListener_OnFacebookSignInSuccess;
                registerTaskCompletionListener.Failure += TaskCompletionListener_Failure;
                firebaseAuth.SignInWithCredential(credential).AddOnSuccessListener(registerTaskCompletionListener).AddOnFailureListener(registerTaskCompletionListener);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// A cancelled Facebook login leaves the method-choice step unchanged.
        /// </summary>
        public void OnCancel()
        {

        }

        /// <summary>
        /// Mirrors the Google success handler, but reads name and e-mail from the signed-in
        /// Firebase user, since no Google account object exists on this path.
        /// </summary>
        void TaskCompletionListener_OnFacebookSignInSuccess(object sender, EventArgs e)
        {
            try
            {
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).successResult != null)
                {
                    CloseProgressDialogue();
                    SetFacebookUI(firebaseAuth);
                    currentView = Helpers.RegisterView.EssentialInfoView;
                    UpdateUI(currentView);
                }

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same locking and hiding as SetGoogleUI, with values taken from the Firebase user.
        /// </summary>
        void SetFacebookUI(FirebaseAuth auth)
        {
            txtRegisterFullName.Text = auth.CurrentUser.DisplayName;
            txtRegisterFullName.Enabled = false;
            txtRegisterEmail.Text = auth.CurrentUser.Email;
            txtRegisterEmail.Enabled = false;

            txtRegisterPassword.Visibility = txtRegisterPasswordLayout.Visibility = ViewStates.Gone;
            txtRegisterConfirmPassword.Visibility = txtRegisterConfirmPasswordLayout.Visibility = ViewStates.Gone;
        }
        #endregion
        #region Colorpicker
        /// <summary>
        /// Applies a colour the same way as the dialog's OK handler, but does not store it in
        /// _color; if parsing fails it only clears isColorPickerVisible.
        /// </summary>
        public void OnColorSelected(int dialogId, int color)
        {
            try
            {
                var draftColor = Java.Lang.Integer.ToHexString(color);
                txtRegisterVehicleColor = ("#" + draftColor);
                txtRegisterVehicleColorImgBtn.SetColorFilter(Android.Graphics.Color.ParseColor(txtRegisterVehicleColor));
            }
            catch (Exception)
            {
                isColorPickerVisible = false;
            }
        }

        /// <summary>
        /// Clears the open-dialog flag so the colour button works again.
        /// </summary>
        public void OnDialogDismissed(int dialogId)
        {
            isColorPickerVisible = false;
        }
        #endregion
    }
}
