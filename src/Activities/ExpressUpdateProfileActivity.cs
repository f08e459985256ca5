/*
 * Lets the signed-in driver edit their profile. On start it finds the form's views, connects to
 * Firebase and subscribes to the driver's record, refilling the form from each snapshot. Submit
 * validates the fields, then either saves at once or, when the phone number differs from the
 * loaded one, runs text-message code verification and saves only after the new number is applied
 * to the user. Saving copies the form into one shared DriverModel, writes it to the database and
 * local storage, and returns to the main activity. The chosen country drives the state drop-down,
 * filled from a bundled resource, and a picked image is kept as base64 in the model's ProfileUrl.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Com.Mukesh.CountryPickerLib;
using Com.Mukesh.CountryPickerLib.Listeners;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Messaging;
using Firebase.Storage;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Refractored.Controls;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// NoHistory = false keeps this screen on the back stack, so it leaves itself through
    /// StartMainActivity. The country-picker interface lets the picker built in ShowPicker call
    /// OnSelectCountry on this instance.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressUpdateProfileActivity : AppCompatActivity, IOnCountryPickerListener
    {
        #region Properties
        /// <summary>
        /// {0} receives an exception or verification message, and the formatted text is shown
        /// through ShowError.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// Request code passed by the profile image tap to ChooseImage. OnActivityResult acts only
        /// on results that carry this same value, 1000.
        /// </summary>
        private int PICK_IMAGE_REQUSET = 1000;
        /// <summary>
        /// Shared by the catch blocks. ClassName is added once in OnCreate, and MethodName is
        /// overwritten by whichever method fails, so a report names the latest failing method that
        /// sets it. Some catch blocks report without this dictionary.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        /// <summary>
        /// The upload started in UploadProfileImageToStore reports both success and failure to this
        /// one listener. Its Successful handler then requests the file's download URL.
        /// </summary>
        private TaskCompletionListeners driverImageCompletionListener = new TaskCompletionListeners();
        /// <summary>
        /// Receives the result of the download URL request that follows a successful upload. Its
        /// Successful handler stores the URL and then saves the profile.
        /// </summary>
        private TaskCompletionListeners driverImageDownLoadUrlListener = new TaskCompletionListeners();
        private LinearLayout editProfileAccountInfo;
        private LinearLayout layoutEditProfileVerifyMobileNoMain;
        private LinearLayout editProfileRootView;
        private ImageView editProfileBackBtn;
        private ImageView imgEditProfileVerifyMobileNoBackBtn;
        private Button btnEditProfileSubmitBtn;
        private Button editProfileResendOTPCodeBtn;
        private Button editProfileSubmitPhoneBtn;
        private CircleImageView imgEditPrfileProfileImage;
        private ImageButton imgEditPrfileCountryImageBtn;
        private ImageButton txtEditPrfileDateofBirthImgBtn;
        private TextInputEditText txtEditPrfileMobileNumberCountryCode;
        private TextInputEditText txtEditPrfileMobileNumber;
        private TextInputEditText txtEditProfileVerfiyMobileOTPToken;
        private TextInputEditText txtEditPrfileAddress;
        private TextInputEditText txtEditPrfileCountry;
        private TextInputEditText txtEditPrfileFullName;
        private TextInputEditText txtEditPrfileDateofBirth;
        private TextView txtEditPrfileDriverReferCodeTitle;
        private TextView txtEditDriverProfileEmail;
        private CountryPicker countryPicker;
        /// <summary>
        /// Set only by OnSelectCountry. While it is null, SaveProfileData keeps the model's stored
        /// CountryCode.
        /// </summary>
        private Country currentSelectedCountry;
        /// <summary>
        /// ShowProgressDialogue sets this builder and alertDialog together, and
        /// CloseProgressDialogue clears them together. The error dialogs use their own local
        /// builder instead.
        /// </summary>
        private AlertDialog.Builder alert;
        private AlertDialog alertDialog;

        /// <summary>
        /// Created only by InitDriverEventListener, and only when there is a connection and a
        /// signed-in user. SaveProfileData does nothing while this is null.
        /// </summary>
        private DriverDetailEventListener driverEventListener;
        /// <summary>
        /// Starts as an empty model in ConnectUIControl and is replaced by a model built from each
        /// database snapshot. On save, the form values are copied into whichever instance is
        /// current.
        /// </summary>
        private DriverModel CurrentDriverModel;
        /// <summary>
        /// Birth date that SaveProfileData writes into the model. SetUIFromModel fills it from the
        /// loaded record, and isValidForm fills it from the field.
        /// </summary>
        private DateTime? dateofBirth;

        /// <summary>
        /// Token taken from the last code-sent callback and passed back by the resend button. It is
        /// null until a code has been sent.
        /// </summary>
        private PhoneAuthProvider.ForceResendingToken mResendToken;
        private string errorTitle;
        private string driverImageDownLoadUrl;
        /// <summary>
        /// Set by the code-sent callback. The OTP submit does nothing until it holds a value, and
        /// it is combined with the typed code to build the credential.
        /// </summary>
        private string mVerificationId;
        /// <summary>
        /// Null until a profile has loaded. Until then any entered number differs from it, so
        /// submit always goes through phone verification.
        /// </summary>
        private string PrevMobileNo;
        /// <summary>
        /// Base64 text of the last picked image. SaveProfileData copies it into ProfileUrl only
        /// when driverImageUploaded is set.
        /// </summary>
        private string profileFileBase64;

        private FirebaseStorage storage;
        /// <summary>
        /// Root reference under which UploadProfileImageToStore builds the per-user image path.
        /// </summary>
        private StorageReference storageRef;
        private FirebaseAuth firebaseAuth;
        private FirebaseDatabase firebaseDatabase;
        /// <summary>
        /// Signed-in user, captured once in InitializeFirebase. It is used for the record listener,
        /// the storage path and the phone-number update.
        /// </summary>
        private Firebase.Auth.FirebaseUser currentUser;
        /// <summary>
        /// Content URI of the last picked image, kept from OnActivityResult.
        /// </summary>
        private Android.Net.Uri filePath;

        /// <summary>
        /// True once an image has been picked and decoded on this screen. It decides whether
        /// SaveProfileData replaces the stored ProfileUrl.
        /// </summary>
        private bool driverImageUploaded;
        /// <summary>
        /// Set when the download URL for an uploaded image arrives.
        /// </summary>
        private bool driverImageSaved;
        /// <summary>
        /// InitPhoneAuthCallback rebuilds this object. ValidatePhoneNumber always builds a new one,
        /// while the resend button builds one only when none exists yet.
        /// </summary>
        private PhoneAuthCallbacks phoneAuthCallbacks;

        //Ref
        private DatePickerChangeDataEventListener fromDatePickerChangeEventListener;

        //To determine button is clicked for knowing which date date picker is bening set
        private bool isDOBBtnClicked;

        //For Spinner
        private List<KeyValuePair<string, string>> StateList;
        /// <summary>
        /// Names shown in the state drop-down, in the same order as StateList, which pairs each
        /// state code (Key) with its name (Value). LoadStateByCountry clears and refills both lists
        /// and the adapter together.
        /// </summary>
        private List<string> StateNames;
        private ArrayAdapter stateNameAdapter;
        private AppCompatAutoCompleteTextView dropEditProfileStates;
        /// <summary>
        /// Code of the state last tapped in the drop-down. It is null when the tapped name matched
        /// no entry in StateList.
        /// </summary>
        private string CurrentSelectedState;
        #endregion


        #region Constructor
        /// <summary>
        /// Order matters. The error title is read before later steps can fail into ShowError, the
        /// layout is set before ConnectUIControl looks up views, and StateNames exists before the
        /// adapter is built over it.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                //To Set Current Class Name For Debugging
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", "ExpressUpdateProfileActivity");
                }
                errorTitle = Resources.GetString(Resource.String.text_error);

                //To Set Current Layout
                SetContentView(Resource.Layout.update_profile_layout);
                //Create Listener And Subscribe to its event
                fromDatePickerChangeEventListener = new DatePickerChangeDataEventListener();
                // The same listener instance is handed to every date picker dialog, so this single
                // subscription receives all date selections.
                fromDatePickerChangeEventListener.DataChange += FromDatePickerChangeEventListener_DataChange;
                StateList = new List<KeyValuePair<string, string>>();
                StateNames = new List<string>();
                //Connect Ui control
                ConnectUIControl();

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                // Each error sets the MethodName key to the method that failed.
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "OnCreate";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// To Connect UI Control With Class Object 
        /// </summary>
        private void ConnectUIControl()
        {
            // Looks up every view, wires the click and item handlers and binds the state adapter,
            // then sets up Firebase and starts the record listener. Those last steps come after
            // the lookups because the listener's handlers write into the views found here.
            try
            {
                // A blank model lets the date picker and the save path run before any snapshot
                // arrives.
                CurrentDriverModel = new DriverModel();
                editProfileRootView = FindViewById<LinearLayout>(Resource.Id.editProfileRootView);
                editProfileAccountInfo = FindViewById<LinearLayout>(Resource.Id.editProfileAccountInfo);
                layoutEditProfileVerifyMobileNoMain = FindViewById<LinearLayout>(Resource.Id.layoutEditProfileVerifyMobileNoMain);
                editProfileBackBtn = FindViewById<ImageView>(Resource.Id.editProfileBackBtn);
                editProfileBackBtn.Click += EditProfileBackBtn_Click;
                imgEditProfileVerifyMobileNoBackBtn = FindViewById<ImageView>(Resource.Id.imgEditProfileVerifyMobileNoBackBtn);
                imgEditProfileVerifyMobileNoBackBtn.Click += ImgEditProfileVerifyMobileNoBackBtn_Click;
                imgEditPrfileProfileImage = FindViewById<CircleImageView>(Resource.Id.imgEditPrfileProfileImage);
                imgEditPrfileProfileImage.Click += ImgEditPrfileProfileImage_Click;
                imgEditPrfileCountryImageBtn = FindViewById<ImageButton>(Resource.Id.imgEditPrfileCountryImageBtn);
                imgEditPrfileCountryImageBtn.Click += ImgEditPrfileCountryImageBtn_Click;
                txtEditPrfileDateofBirthImgBtn = FindViewById<ImageButton>(Resource.Id.txtEditPrfileDateofBirthImgBtn);
                txtEditPrfileDateofBirthImgBtn.Click += TxtEditPrfileDateofBirthImgBtn_Click;
                txtEditPrfileFullName = FindViewById<TextInputEditText>(Resource.Id.txtEditPrfileFullName);
                txtEditPrfileMobileNumber = FindViewById<TextInputEditText>(Resource.Id.txtEditPrfileMobileNumber);
                txtEditPrfileMobileNumberCountryCode = FindViewById<TextInputEditText>(Resource.Id.txtEditPrfileMobileNumberCountryCode);
                txtEditPrfileDateofBirth = FindViewById<TextInputEditText>(Resource.Id.txtEditPrfileDateofBirth);
                txtEditPrfileCountry = FindViewById<TextInputEditText>(Resource.Id.txtEditPrfileCountry);
                txtEditPrfileAddress = FindViewById<TextInputEditText>(Resource.Id.txtEditPrfileAddress);
                txtEditProfileVerfiyMobileOTPToken = FindViewById<TextInputEditText>(Resource.Id.txtEditProfileVerfiyMobileOTPToken);
                dropEditProfileStates = FindViewById<AppCompatAutoCompleteTextView>(Resource.Id.dropEditProfileStates);
                btnEditProfileSubmitBtn = FindViewById<Button>(Resource.Id.btnEditProfileSubmitBtn);
                btnEditProfileSubmitBtn.Click += BtnEditProfileSubmitBtn_Click;
                editProfileSubmitPhoneBtn = FindViewById<Button>(Resource.Id.editProfileSubmitPhoneBtn);
                editProfileSubmitPhoneBtn.Click += EditProfileSubmitPhoneBtn_Click;
                editProfileResendOTPCodeBtn = FindViewById<Button>(Resource.Id.editProfileResendOTPCodeBtn);
                editProfileResendOTPCodeBtn.Click += EditProfileResendOTPCodeBtn_Click;
                //Adapter
                stateNameAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, StateNames);
                // The drop-down draws its suggestions through this adapter. It starts empty until
                // a country is loaded by LoadStateByCountry.
                dropEditProfileStates.Adapter = stateNameAdapter;
                dropEditProfileStates.ItemClick += DropEditProfileStates_ItemClick;
                //Referal code
                txtEditPrfileDriverReferCodeTitle = FindViewById<TextView>(Resource.Id.txtEditPrfileDriverReferCodeTitle);
                txtEditDriverProfileEmail = FindViewById<TextView>(Resource.Id.txtEditDriverProfileEmail);

                // InitializeFirebase must run first, because InitDriverEventListener reads the
                // currentUser it sets.
                InitializeFirebase();
                InitDriverEventListener();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// To Change Mobile With Country Code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtEditPrfileMobileNumber_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Acts only after a country has been picked. The field's new text is the picked dial
            // code followed by the text carried by the change event.
            if (currentSelectedCountry != null)
            {
                txtEditPrfileMobileNumber.Text = currentSelectedCountry.DialCode + e.Text?.ToString();
            }
        }

        /// <summary>
        /// For Drop Eit Text State For Select event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DropEditProfileStates_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The tapped name is matched case-insensitively against StateList to find its code.
            // With no match, FirstOrDefault returns a default pair whose Key is null, so
            // CurrentSelectedState becomes null and the save keeps the stored State.
            string stateName = e.Parent.GetItemAtPosition(e.Position).ToString();
            KeyValuePair<string, string> entity = StateList.Where(model => string.Compare(model.Value, stateName, true) == 0).FirstOrDefault();
            CurrentSelectedState = entity.Key;
        }

        /// <summary>
        /// To Show Data Picker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtEditPrfileDateofBirthImgBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Marks the next date selection as belonging to the birth date field. The
                // DataChange handler reads this flag and then clears it.
                isDOBBtnClicked = true;
                ShowDatePickerDialog();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// To Show Date Picker
        /// </summary>
        /// <returns></returns>
        public void ShowDatePickerDialog()
        {
            try
            {
                // The dialog opens on the stored birth date when the model has one, and on today
                // otherwise.
                DateTime currentDate = DateTime.Now;
                if (CurrentDriverModel != null)
                {
                    if (CurrentDriverModel.BirthDate.HasValue)
                    {
                        if (CurrentDriverModel.BirthDate.HasValue)
                        {
                            currentDate = CurrentDriverModel.BirthDate.Value;
                        }
                    }
                }
                // DatePickerDialog takes a zero-based month, hence Month - 1. A stored date of 15
                // March passes year, 2 and 15.
                Android.App.DatePickerDialog datePickerDialog = new Android.App.DatePickerDialog(this, fromDatePickerChangeEventListener, currentDate.Year, currentDate.Month - 1, currentDate.Day);
                datePickerDialog.Show();
            }
            catch (Exception ex)
            {
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ShowDatePickerDialog";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Event Call When User Selected Date From Date Picker Dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FromDatePickerChangeEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                // Only the shared date listener raises this event, and it carries the picked year,
                // zero-based month and day.
                if (sender != null && sender is DatePickerChangeDataEventListener)
                {
                    var datePickerChangeData = sender as DatePickerChangeDataEventListener;

                    if (isDOBBtnClicked)
                    {
                        // The picked month is zero-based, so + 1 turns 2 back into March. The
                        // dd/MM/yyyy text matches the ParseExact format in isValidForm, so 15
                        // March 1990 is written as 15/03/1990 and parses back on submit.
                        txtEditPrfileDateofBirth.Text = new DateTime(datePickerChangeData.SelectedYear, datePickerChangeData.SelectedMonth + 1, datePickerChangeData.SelectedDayOfMonth).ToString("dd/MM/yyyy");
                    }
                }


            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
            finally
            {
                // Cleared in finally, so a failed date conversion does not leave the flag set for
                // the next selection.
                isDOBBtnClicked = false;
            }
        }

        /// <summary>
        /// To Resend OTP To User Mobile No
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditProfileResendOTPCodeBtn_Click(object sender, EventArgs e)
        {
            // Code and number are joined with no dot here, unlike the stored form. A code field of
            // +1 and a number of 5550100 give +15550100.
            var PhoneToken = txtEditPrfileMobileNumberCountryCode.Text + txtEditPrfileMobileNumber.Text;
            // Reuses the callbacks from an earlier request, and builds them only if this resend is
            // the first request.
            if (phoneAuthCallbacks == null)
            {
                InitPhoneAuthCallback();
            }
            // 60 seconds is the verification timeout. Passing mResendToken makes this a resend;
            // before any code-sent callback the token is null.
            PhoneAuthProvider.Instance.VerifyPhoneNumber(PhoneToken, 60, Java.Util.Concurrent.TimeUnit.Seconds, this, phoneAuthCallbacks, mResendToken);
        }

        /// <summary>
        /// To Submit Phone
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditProfileSubmitPhoneBtn_Click(object sender, EventArgs e)
        {
            // Nothing happens until the code-sent callback has stored a verification id.
            if (!string.IsNullOrEmpty(mVerificationId) && !string.IsNullOrWhiteSpace(mVerificationId))
            {
                VerifyOTPCode();
            }
        }

        /// <summary>
        /// To Pick Country Code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgEditPrfileCountryImageBtn_Click(object sender, EventArgs e)
        {
            ShowPicker();
        }

        /// <summary>
        /// To Submit Profile
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnEditProfileSubmitBtn_Click(object sender, EventArgs e)
        {
            // Validation marks each bad field with its own error and stops here, so the connection
            // check and save never run.
            if (!isValidForm())
            {
                return;
            }

            // Checked after validation, so field errors still show when the device is offline.
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.text_error), Resources.GetString(Resource.String.text_error_connection_error_message));
                return;
            }

            // The compare ignores case. Only a changed number, country code included, goes through
            // phone verification, and in that path the profile is saved only after the new
            // credential is applied to the user.
            if (string.Compare(PrevMobileNo, txtEditPrfileMobileNumberCountryCode.Text + "." + txtEditPrfileMobileNumber.Text, true) != 0)
            {
                ValidatePhoneNumber();
                return;
            }
            // The number is unchanged, so the profile is saved with no verification step.
            SaveUserToDb();
        }


        /// <summary>
        /// To Verify InComing Phone Number
        /// </summary>
        private void ValidatePhoneNumber()
        {
            // Same joined number as the resend path; +1 and 5550100 become +15550100.
            var PhoneToken = txtEditPrfileMobileNumberCountryCode.Text + txtEditPrfileMobileNumber.Text;
            // Builds new callbacks each time and subscribes this activity's three handlers to
            // them.
            InitPhoneAuthCallback();
            // Starts verification without a resend token. The outcome arrives through one of three
            // callback events: completed, code sent or failed.
            Firebase.Auth.PhoneAuthProvider.Instance.VerifyPhoneNumber(PhoneToken, 60, Java.Util.Concurrent.TimeUnit.Seconds, this, phoneAuthCallbacks);
        }

        /// <summary>
        /// To Verify OTP Code
        /// </summary>
        public void VerifyOTPCode()
        {
            // Both the typed code and the stored verification id must be non-blank. Otherwise the
            // method returns without any message.
            var code = txtEditProfileVerfiyMobileOTPToken.Text;
            if (!string.IsNullOrEmpty(code) && !string.IsNullOrWhiteSpace(code) && !string.IsNullOrEmpty(mVerificationId) && !string.IsNullOrWhiteSpace(mVerificationId))
            {

                // The credential is only assembled here. Whether the code is right becomes known
                // only when the update task in UpdatePhoneNumberAndSave completes.
                PhoneAuthCredential credential = Firebase.Auth.PhoneAuthProvider.GetCredential(mVerificationId, code);
                UpdatePhoneNumberAndSave(credential);

            }
        }

        /// <summary>
        /// To Apply Phone Credential To Current User And Save Profile
        /// </summary>
        /// <param name="credential"></param>
        private void UpdatePhoneNumberAndSave(PhoneAuthCredential credential)
        {
            // Returns silently without a signed-in user or a credential, for example when the
            // completed callback carried no credential.
            if (currentUser == null || credential == null)
            {
                return;
            }
            // A new listener per call, so each update attempt has its own success and failure
            // handlers.
            var phoneUpdateListener = new TaskCompletionListeners();
            // The profile is saved only after the user's phone number update succeeds. A failure
            // shows the wrong-format message and saves nothing.
            phoneUpdateListener.Successful += (o, ev) => SaveUserToDb();
            phoneUpdateListener.Failure += (o, ev) => ShowError(errorTitle, Resources.GetString(Resource.String.text_error_wrong_mobile_format));
            currentUser.UpdatePhoneNumber(credential).AddOnSuccessListener(phoneUpdateListener).AddOnFailureListener(phoneUpdateListener);
        }

        /// <summary>
        /// To Init Phone Callback
        /// </summary>
        public void InitPhoneAuthCallback()
        {
            // Each call makes a new instance and subscribes to it. Earlier instances keep their
            // own subscriptions.
            phoneAuthCallbacks = new PhoneAuthCallbacks();
            phoneAuthCallbacks.VerificationCompletedEvent += PhoneAuthCallbacks_VerificationCompleted;
            phoneAuthCallbacks.CodeSentEvent += PhoneAuthCallbacks_CodeSentEvent;
            phoneAuthCallbacks.VerificationFailedEvent += PhoneAuthCallbacks_VerificationFailedEvent;
        }

        /// <summary>
        /// To Completed Phone Auth Verification
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhoneAuthCallbacks_VerificationCompleted(object sender, EventArgs e)
        {
            PhoneAuthCallbacks phoneAuthCallbacks = null;
            PhoneAuthCredential phoneAuthCredential = null;
            // This path skips the OTP screen. The credential carried by the callbacks object is
            // applied straight to the user, and the profile is saved on success.
            if (sender is PhoneAuthCallbacks)
            {
                phoneAuthCallbacks = sender as PhoneAuthCallbacks;
                phoneAuthCredential = phoneAuthCallbacks.authCredential;
                UpdatePhoneNumberAndSave(phoneAuthCredential);
            }
        }

        /// <summary>
        /// To Show OTP Verification code
        /// </summary>
        private void ShowOTPVerfication()
        {
            //Show the OTP layout
            editProfileAccountInfo.Visibility = ViewStates.Gone;
            // Swaps the account form for the OTP entry panel. The panel's back button reverses the
            // swap.
            layoutEditProfileVerifyMobileNoMain.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// To Get OTP Phone Auth Verfiuyu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhoneAuthCallbacks_CodeSentEvent(object sender, EventArgs e)
        {
            PhoneAuthCallbacks phoneAuthCallbacks = null;
            if (sender is PhoneAuthCallbacks)
            {
                phoneAuthCallbacks = sender as PhoneAuthCallbacks;
                // Both values are kept for later use: the token for a resend, and the id for
                // building the credential from the typed code.
                mResendToken = phoneAuthCallbacks.mResendToken;
                mVerificationId = phoneAuthCallbacks.mVerificationId;
                ShowOTPVerfication();
            }
        }

        /// <summary>
        /// To Handle Phone Auth Verification Failed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhoneAuthCallbacks_VerificationFailedEvent(object sender, EventArgs e)
        {
            PhoneAuthCallbacks phoneAuthCallbacks = null;
            if (sender is PhoneAuthCallbacks)
            {
                phoneAuthCallbacks = sender as PhoneAuthCallbacks;
                // Shows the exception message only when one is attached; otherwise the failure
                // produces no message.
                if (phoneAuthCallbacks.VerficationException != null)
                {
                    ShowError(errorTitle, string.Format(ERROR_TEMPLATE, phoneAuthCallbacks.VerficationException.Message));
                }
            }
        }

        /// <summary>
        /// To Save User To Database
        /// </summary>
        private void SaveUserToDb()
        {
            // Both save paths, the verified one and the unchanged-number one, end in
            // SaveProfileData through this method.
            SaveProfileData();
        }

        /// <summary>
        /// To Show Image Selection
        /// </summary>
        /// <param name="requestId"></param>
        private void ChooseImage(int requestId)
        {
            string title = Resources.GetString(Resource.String.text_select_image);
            try
            {
                // An implicit get-content request for any image type, wrapped in a chooser. The
                // pick comes back to OnActivityResult together with requestId.
                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, title), requestId);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ChooseImage";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// To Handle Activity Result
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="data"></param>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Acts only on a successful pick that returns a URI and carries this screen's request
            // code. Cancelled picks and other request codes end after the base call.
            Bitmap bm = null;
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (requestCode == PICK_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    filePath = data.Data;
                    // A failed decode returns null and leaves the shown image, the flag and the
                    // base64 text unchanged.
                    bm = GetBitmap(filePath, requestCode);
                    if (bm != null)
                    {
                        imgEditPrfileProfileImage.SetImageBitmap(bm);
                        // From here on, the next save replaces ProfileUrl with the base64 text of
                        // this bitmap.
                        driverImageUploaded = true;
                        profileFileBase64 = UtilityHelper.ConvertImageToBase64(bm);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        ///To Get Image Bitmap
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        private Bitmap GetBitmap(Android.Net.Uri imagePath, int requestCode)
        {
            Bitmap bitmap = null;
            try
            {
                // ImageDecoder is available from API 29 (Q). Older versions use the MediaStore
                // call instead.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Q)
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
                // Only IOException is handled here, and it yields null. Any other exception
                // carries on to the catch in OnActivityResult.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    // Stores the request code under the resultCode key of the shared report
                    // properties.
                    errorProperties["resultCode"] = requestCode.ToString();
                }
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "GetBitmap";
                }
                Crashes.TrackError(ex, errorProperties);
            }
            return bitmap;
        }

        /// <summary>
        /// To Save User Profile Image To Firebase Database
        /// </summary>
        public void UploadProfileImageToStore(Android.Net.Uri filePath)
        {
            string imageFileUID;
            string downloadPath = null;
            try
            {
                // Uploads the picked file to <uid>/images/ProfileImage/<name>. When that succeeds
                // it asks for the download URL and then saves the profile. Nothing runs without a
                // signed-in user that has a Uid.
                if (currentUser != null && !string.IsNullOrEmpty(currentUser.Uid))
                {
                    var userRef = storageRef.Child(currentUser.Uid);
                    if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.ProfileUrl))
                    {
                        // An existing ProfileUrl lets GetImageUID reuse that stored file's name,
                        // so the upload targets the same object. Without one, a new GUID names the
                        // file.
                        downloadPath = CurrentDriverModel.ProfileUrl;
                    }
                    imageFileUID = GetImageUID(downloadPath);
                    var imageRef = userRef.Child("images/ProfileImage/" + imageFileUID);
                    // One shared listener receives both outcomes of the upload task and raises
                    // Successful or Failure accordingly.
                    imageRef.PutFile(filePath).AddOnFailureListener(driverImageCompletionListener).AddOnSuccessListener(driverImageCompletionListener);

                    driverImageCompletionListener.Successful += (o, e) =>
                        {
                            if (o is TaskCompletionListeners)
                            {
                                // Second step: the download URL request reports to
                                // driverImageDownLoadUrlListener.
                                imageRef.GetDownloadUrl().AddOnSuccessListener(driverImageDownLoadUrlListener);
                            }
                        };
                    driverImageCompletionListener.Failure += (w, r) =>
                        {
                            Snackbar.Make(editProfileRootView, Resources.GetString(Resource.String.text_image_not_uploaded), Snackbar.LengthShort).Show();
                        };
                    driverImageDownLoadUrlListener.Successful += (o, e) =>
                        {
                            // Only a non-null result counts, and its string form becomes
                            // driverImageDownLoadUrl.
                            if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                            {
                                driverImageSaved = true;
                                driverImageDownLoadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                                Snackbar.Make(editProfileRootView, Resources.GetString(Resource.String.text_image_uploaded), Snackbar.LengthShort).Show();
                                // The profile is saved only once the download URL has arrived.
                                SaveProfileData();
                            }
                        };

                }
            }
            catch (Exception ex)
            {
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "UploadProfileImageToStore";
                }
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Get Uploaded Image UID
        /// </summary>
        /// <returns></returns>
        private string GetImageUID(string imageUrl)
        {
            // Starts as a fresh GUID, which is also the result when the URL is blank or parsing
            // throws.
            string imageUid = Guid.NewGuid().ToString();
            string[] urlSplitter;
            string[] GUIDSplitter;
            string urlSplitterChar = "%2F";
            string GUIDSplitterChar = "?";
            try
            {
                if (!string.IsNullOrEmpty(imageUrl) && !string.IsNullOrWhiteSpace(imageUrl))
                {
                    // Splits on the URL-encoded slash %2F, keeps the last segment and cuts it at
                    // the first ?. For example,
                    // .../o/u1%2Fimages%2FProfileImage%2Fabc-123?alt=media ends in
                    // abc-123?alt=media, which gives abc-123. A URL with no %2F yields everything
                    // before its first ?.
                    urlSplitter = imageUrl.Split(urlSplitterChar, StringSplitOptions.RemoveEmptyEntries);
                    if (urlSplitter != null && urlSplitter.Length > 0)
                    {
                        GUIDSplitter = urlSplitter[urlSplitter.Length - 1].Split(GUIDSplitterChar, StringSplitOptions.None);
                        if (GUIDSplitter != null && GUIDSplitter.Length > 0)
                        {
                            imageUid = GUIDSplitter[0];
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "GetImageUID";
                }
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, errorProperties);
            }
            return imageUid;
        }

        /// <summary>
        /// To Save Profile Data to store
        /// </summary>
        private void SaveProfileData()
        {
            // Copies the form fields into CurrentDriverModel, writes it through the listener and
            // the local store, then leaves for the main activity. Without a record listener
            // nothing is written and the screen stays open.
            try
            {
                if (driverEventListener != null && CurrentDriverModel != null)
                {
                    CurrentDriverModel.FullName = txtEditPrfileFullName.Text;
                    // Stored as code, dot, number, such as +1.5550100. This is the form
                    // SetUIFromModel splits and isValidForm checks.
                    CurrentDriverModel.Phone = txtEditPrfileMobileNumberCountryCode.Text + "." + txtEditPrfileMobileNumber.Text;
                    // dateofBirth is set only by a successful parse in isValidForm or by loading
                    // the profile. With a blank field, the value from the last load or parse is
                    // saved, or none when there was neither.
                    CurrentDriverModel.BirthDate = dateofBirth;
                    CurrentDriverModel.Country = txtEditPrfileCountry.Text;
                    // The country name always comes from the text field, but the country code
                    // changes only when a country was picked on this screen.
                    if (currentSelectedCountry != null)
                    {
                        CurrentDriverModel.CountryCode = currentSelectedCountry.Code;
                    }
                    CurrentDriverModel.Address = txtEditPrfileAddress.Text;
                    // A null or empty pick keeps the State already in the model.
                    if (!string.IsNullOrEmpty(CurrentSelectedState))
                    {
                        CurrentDriverModel.State = CurrentSelectedState;
                    }
                    if (driverImageUploaded)
                    {
                        // Here ProfileUrl holds base64 image data, which SetUIFromModel decodes
                        // back into a bitmap.
                        CurrentDriverModel.ProfileUrl = profileFileBase64;
                    }


                    // The order is database write, local copy, then navigation. An exception in
                    // either write skips navigation and shows the error dialog instead.
                    driverEventListener.UpdateDetail(CurrentDriverModel);
                    AppDataHelper.SaveDriverInfoLocal(CurrentDriverModel);
                    StartMainActivity();
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "SaveProfileData";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// To Check Form Validity
        /// </summary>
        /// <returns></returns>
        private bool isValidForm()
        {
            // The pattern needs +, then 1 to 3 digits, a dot, 4 to 14 digits and an optional tail
            // starting with x. Digits may be ASCII 0-9 or in the range U+0660 to U+0669. So
            // +1.5550100 passes, +1.555 fails (three digits) and 1.5550100 fails (no plus).
            string phoneRegex = "^\\+[\\u0660-\\u06690-9]{1,3}\\.[\\u0660-\\u06690-9]{4,14}(?:x.+)?$";
            string Fullname = txtEditPrfileFullName.Text;
            string MobileNumber;
            // Every check runs even after an earlier one fails, so all bad fields show their
            // errors at once.
            bool isValid = true;
            bool phoneValidCheck;

            //Check Fullname
            if (string.IsNullOrEmpty(Fullname) || string.IsNullOrWhiteSpace(Fullname) || Fullname.Length < 6)
            {
                txtEditPrfileFullName.Error = Resources.GetString(Resource.String.text_error_fullname_length);
                if (isValid)
                    isValid = false;
            }

            //Check Phone
            MobileNumber = txtEditPrfileMobileNumberCountryCode.Text + "." + txtEditPrfileMobileNumber.Text;
            // Built exactly as SaveProfileData stores the phone, so the pattern checks the very
            // value that will be saved.
            phoneValidCheck = System.Text.RegularExpressions.Regex.IsMatch(MobileNumber, phoneRegex, RegexOptions.IgnoreCase);
            if (!phoneValidCheck)
            {
                txtEditPrfileMobileNumber.Error = Resources.GetString(Resource.String.text_error_wrong_mobile_format);
                if (isValid)
                    isValid = false;
            }

            //Check Date Of birth
            Fullname = txtEditPrfileDateofBirth.Text;
            // The Fullname variable is reused for the birth date text. A blank date is accepted
            // and leaves dateofBirth as it was.
            if (!string.IsNullOrEmpty(Fullname) && !string.IsNullOrWhiteSpace(Fullname))
            {
                try
                {
                    // Exact dd/MM/yyyy in the invariant culture: 15/03/1990 parses, while
                    // 15/3/1990 and 1990-03-15 fail and mark the field.
                    dateofBirth = DateTime.ParseExact(Fullname, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    txtEditPrfileDateofBirth.Error = Resources.GetString(Resource.String.text_error_date_of_birth_format);
                    if (isValid)
                        isValid = false;
                }
                catch (Exception)
                {
                    txtEditPrfileDateofBirth.Error = Resources.GetString(Resource.String.text_error_date_of_birth_format);
                    if (isValid)
                        isValid = false;
                }
            }
            return isValid;
        }

        /// <summary>
        /// To Show Image  Picker When Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgEditPrfileProfileImage_Click(object sender, EventArgs e)
        {
            ChooseImage(PICK_IMAGE_REQUSET);
        }

        /// <summary>
        /// To Return Form OTP Verification layout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgEditProfileVerifyMobileNoBackBtn_Click(object sender, EventArgs e)
        {
            // Hides the OTP panel and shows the form again. The stored verification id stays set.
            layoutEditProfileVerifyMobileNoMain.Visibility = ViewStates.Gone;
            editProfileAccountInfo.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// To Move Back To main activity
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditProfileBackBtn_Click(object sender, EventArgs e)
        {
            // Leaves the screen without saving anything.
            StartMainActivity();
        }

        /// <summary>
        /// To Moveto Main Activity
        /// </summary>
        private void StartMainActivity()
        {
            // Finish closes this screen, so going back from the main activity does not return
            // here.
            StartActivity(typeof(MainActivity));
            Finish();
        }

        /// <summary>
        /// To Show Country Picker Diialog
        /// </summary>
        private void ShowPicker()
        {
            // Builds a new searchable picker, sorted by country name, on every call. A selection
            // calls OnSelectCountry on this activity.
            CountryPicker.Builder builder = new CountryPicker.Builder()
                        .With(this)
                        .Listener(this);

            int themeColor = 1;
            builder
                .Theme(themeColor)
                .CanSearch(true)
                .SortBy(CountryPicker.SortByName);

            countryPicker = builder.Build();
            countryPicker.ShowDialog(this);
        }

        /// <summary>
        /// Interface Implementation For Country Picker Selection
        /// </summary>
        /// <param name="country"></param>
        public void OnSelectCountry(Country country)
        {
            // The picked country fills the country name and dial-code fields and reloads the
            // states for its code. The number field is left as typed.
            currentSelectedCountry = country;
            txtEditPrfileCountry.Text = currentSelectedCountry.Name;
            txtEditPrfileMobileNumberCountryCode.Text = currentSelectedCountry.DialCode;
            LoadStateByCountry(currentSelectedCountry.Code);
        }

        /// <summary>
        /// To Load State By Country
        /// </summary>
        /// <param name="countryCode"></param>
        public void LoadStateByCountry(string countryCode)
        {
            try
            {
                string jsonStateOutput;
                XmlDocument jsonDoc;
                List<XmlNode> country_stateNodeList;
                // The raw resource is read in full and parsed as XML. The query selects every
                // states element under the country_state whose iso2 child equals the given code.
                using (var sr = new StreamReader(Application.Context.Resources.OpenRawResource(Resource.Raw.json_countries_state)))
                {
                    jsonStateOutput = sr.ReadToEnd();
                }
                jsonDoc = new XmlDocument();
                jsonDoc.LoadXml(jsonStateOutput);
                country_stateNodeList = jsonDoc.SelectNodes(string.Format("//countries_states/country_state[iso2='{0}']/states", countryCode))
                                   .Cast<XmlNode>().ToList();

                // An unknown code or an empty match leaves the previously loaded states in place.
                if (country_stateNodeList != null && country_stateNodeList.Count > 0)
                {
                    // StateList, StateNames and the adapter are cleared and refilled together, so
                    // names and codes stay in the same order. Each states node needs state_code
                    // and name children; a missing one makes SelectSingleNode return null, and the
                    // loop throws into the catch below.
                    StateList.Clear();
                    StateNames.Clear();
                    stateNameAdapter.Clear();
                    foreach (XmlNode node in country_stateNodeList)
                    {
                        StateList.Add(new KeyValuePair<string, string>(node.SelectSingleNode("state_code").InnerText, node.SelectSingleNode("name").InnerText));
                        StateNames.Add(node.SelectSingleNode("name").InnerText);
                        stateNameAdapter.Add(node.SelectSingleNode("name").InnerText);
                    }
                    // Re-runs the adapter filter on the drop-down's current text, so the shown
                    // suggestions come from the new list.
                    stateNameAdapter.Filter.InvokeFilter(dropEditProfileStates.Text, dropEditProfileStates);
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "LoadStateByCountry";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Finds the stored code in StateList case-insensitively and shows its name. StateList must
        /// be loaded first; a blank code or no match leaves the text as it was.
        /// </summary>
        private void SetStateSelectedItem(string stateCode)
        {
            if (!string.IsNullOrEmpty(stateCode))
            {
                KeyValuePair<string, string> entity = StateList.Where(model => string.Compare(model.Key, stateCode, true) == 0).FirstOrDefault();
                if (!string.IsNullOrEmpty(entity.Key))
                {
                    dropEditProfileStates.Text = entity.Value;
                }
            }
        }

        /// <summary>
        /// To Init Firebase Property
        /// </summary>
        private void InitializeFirebase()
        {
            try
            {
                // The database comes from AppDataHelper, while auth and storage use their default
                // instances.
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                storage = FirebaseStorage.Instance;
                storageRef = storage.GetReferenceFromUrl("gs://YOUR_FIREBASE_STORAGE_BUCKET");
                // Null when nobody is signed in. Then no record listener is created, and no upload
                // or phone update runs.
                currentUser = firebaseAuth.CurrentUser;
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// To Init Driver Event Listener
        /// </summary>
        private void InitDriverEventListener()
        {
            // When the device is offline at start, the error is shown and no listener is created.
            // The form stays empty and saving does nothing.
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.text_error), Resources.GetString(Resource.String.text_error_connection_error_message));
                return;
            }
            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
                // The handlers are attached before Create is called with the user's Uid.
                driverEventListener.Create(currentUser.Uid, true);
            }
        }

        /// <summary>
        /// To Handle Cancel Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverDetailEventListener)
            {
                var driverEventLsitener = sender as DriverDetailEventListener;
                // When Error is null, the message slot in the template stays empty.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, driverEventLsitener.Error?.Message));
            }
        }

        /// <summary>
        /// To Handle Data Change Vent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverDetailEventListener)
                {
                    var driverEventListener = sender as DriverDetailEventListener;
                    // Snapshots with no value or no children are ignored, so the current model and
                    // form stay as they are.
                    if (driverEventListener.Snapshot.Value != null && driverEventListener.Snapshot.HasChildren)
                    {
                        DataSnapshot dataSnapshot = driverEventListener.Snapshot;
                        // Each change replaces the model and refills the form, which overwrites
                        // any edits not yet saved.
                        CurrentDriverModel = new DriverModel(dataSnapshot);
                        SetUIFromModel();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "DriverEventListener_DataChange";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Method To Fill UI From Model
        /// </summary>
        private void SetUIFromModel()
        {
            if (CurrentDriverModel != null)
            {
                // Phone must contain a dot: splitted[0] is the code and splitted[1] the number, so
                // +1.5550100 gives +1 and 5550100. A null phone or one without a dot throws, and
                // the DataChange handler catches it.
                string[] splitted = CurrentDriverModel.Phone.Split('.');
                txtEditPrfileFullName.Text = CurrentDriverModel.FullName;
                txtEditPrfileMobileNumberCountryCode.Text = splitted[0];
                // PrevMobileNo holds the stored "code.number" as loaded. The submit button compares
                // the fields against it to decide whether a text-message code is needed before
                // saving.
                txtEditPrfileMobileNumber.Text = splitted[1];
                PrevMobileNo = CurrentDriverModel.Phone;

                if (CurrentDriverModel.BirthDate.HasValue)
                {
                    if (CurrentDriverModel.BirthDate.HasValue)
                    {
                        txtEditPrfileDateofBirth.Text = CurrentDriverModel.BirthDate.Value.ToString("dd/MM/yyyy");
                        dateofBirth = CurrentDriverModel.BirthDate.Value;
                    }
                }

                txtEditPrfileCountry.Text = CurrentDriverModel.Country;
                txtEditPrfileAddress.Text = CurrentDriverModel.Address;
                // States are loaded before SetStateSelectedItem runs, because that lookup reads
                // StateList.
                LoadStateByCountry(CurrentDriverModel.CountryCode);
                SetStateSelectedItem(CurrentDriverModel.State);
                txtEditPrfileDriverReferCodeTitle.Text = string.Format("{0} : {1}", Resources.GetString(Resource.String.text_my_referal_code), CurrentDriverModel.DriverCode);
                txtEditDriverProfileEmail.Text = string.Format("{0} : {1}", Resources.GetString(Resource.String.text_email), CurrentDriverModel.Email);
                if (!string.IsNullOrEmpty(CurrentDriverModel.ProfileUrl) && !string.IsNullOrWhiteSpace(CurrentDriverModel.ProfileUrl))
                {
                    // ProfileUrl is decoded as base64 image data. A null bitmap leaves the current
                    // image in place.
                    Bitmap bitmap = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.ProfileUrl);
                    if (bitmap != null)
                    {
                        imgEditPrfileProfileImage.SetImageBitmap(bitmap);
                    }
                }
            }
        }

        /// <summary>
        /// To Show Error Dialog
        /// </summary>
        /// <param name="title"></param>
        /// <param name="errorMessage"></param>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string OKText = Resources.GetString(Resource.String.text_ok);
                // Uses a new local builder on each call, separate from the progress dialog's alert
                // field, so several errors appear as separate dialogs.
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(OKText, (senderAlert, args) =>
                {
                    alert.Dispose();
                });

                alert.Show();
            }
            catch (Exception ex)
            {
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ShowError";
                }
                Crashes.TrackError(ex, errorProperties);
            }

        }

        /// <summary>
        /// To Show Progress Dialog
        /// </summary>
        private void ShowProgressDialogue()
        {
            alert = new AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.progress_item_layout);
            // Cannot be cancelled by the user, so only CloseProgressDialogue removes it.
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }

        /// <summary>
        /// To Close Progress Diaog
        /// </summary>
        private void CloseProgressDialogue()
        {
            // Tests alert but dismisses alertDialog. Both are set by the same ShowProgressDialogue
            // call.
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
