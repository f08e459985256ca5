/*
 * Lets a signed-in driver replace the phone number on their account: it shows the stored number,
 * checks a new one, confirms it with a one-time SMS code through Firebase phone authentication,
 * then updates both the Firebase Auth user and the driver record before returning to settings. The
 * driver record arrives through a DriverDetailEventListener, whose data-change event fills the
 * old-number fields. Submitting in the number view starts verification, and the code-sent callback
 * stores the verification id and resend token and switches to the code view. From there a typed
 * code or an instant verification yields a credential for ApplyPhoneCredential, which changes the
 * auth phone number and then calls UpdateMobileNo to write newMobileNo and show a dialog leading
 * to settings. currentView, mVerificationId, mResendToken and newMobileNo are shared across these
 * callbacks and decide what the submit and back buttons do.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Views;
using Android.Widget;
using ExpressDriver.EventListeners;
using Firebase.Auth;
using Firebase.Database;
using Google.Android.Material.TextField;
using Java.Util.Concurrent;
using Microsoft.AppCenter.Crashes;
using System.Timers;
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// NoHistory = false keeps this activity on the back stack; the back image in the number view
    /// and the confirmation dialog both leave through StartSettingsActivity, which finishes it.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]    
    public class ExpressChangeMobileNoActivity : AppCompatActivity
    {        
        /// <summary>
        /// The {0} slot receives an exception message, so each error dialog built from it ends with
        /// the failing call's own text; a null message leaves the slot empty.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        private string errorTitle;
       
        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;
        FirebaseUser currentUser;
        DriverModel CurrentDriverModel;
       
        LinearLayout layoutChangeMobileNoMain;
        ImageView imgChangeMobileNoBackBtn;        
        EditText txtChangeMobileNumberOldNumber, txtChangeMobileNumber,    
                 txtChangeMobileOTPToken, txtChangeMobileNumberCountryCode, txtChangeMobileNumberOldCountryCode;
        TextInputLayout txtChangeMobileOTPTokenLayout, txtChangeMobileNumberOldNumberLayout, txtChangeMobileNumberLayout,
                        txtChangeMobileNumberOldCountryCodeLayout,
                        txtChangeMobileNumberCountryCodeLayout;
        Button changeMobileResendOTPCodeBtn, changeMobileSubmitPhoneBtn;
        /// <summary>
        /// Used by the handlers that report to Crashes with properties; MethodName is overwritten
        /// on each failure, so a report carries the method of that failure plus the ClassName set
        /// in OnCreate.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        DriverDetailEventListener driverEventListener;

        /// <summary>
        /// Holds the number in "code.number" form from the last code request; UpdateMobileNo writes
        /// it to the driver record after verification succeeds.
        /// </summary>
        string newMobileNo;
        PhoneAuthCallbacks phoneAuthCallbacks;
        /// <summary>
        /// Token from the code-sent callback, passed back on resend; null until a code has been
        /// sent.
        /// </summary>
        PhoneAuthProvider.ForceResendingToken mResendToken;
        /// <summary>
        /// Set only by PhoneAuthCallbacks_CodeSentEvent; while it is empty, submitting in the code
        /// view does nothing.
        /// </summary>
        string mVerificationId;
        /// <summary>
        /// Chooses what the submit and back buttons do; changed only by the code-sent callback, to
        /// PhoneVerfication, and by GoBack, to MobileNoView.
        /// </summary>
        ChangeMobileView currentView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // Dictionary.Add throws on a duplicate key, so the class name is added only when
                // absent.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", nameof(ExpressChangeMobileNoActivity));
                }
                // errorTitle is loaded before SetContentView, so a failure in the layout or
                // controls still gets a titled dialog.
                errorTitle = this.Resources.GetString(Resource.String.errorTitle);
                SetContentView(Resource.Layout.activity_change_mobile_no);
                // ConnectUIControl also starts Firebase and the driver listener, so the stored
                // number appears when the listener's data-change fires, not during OnCreate.
                ConnectUIControl();
            }
            catch (Exception ex)
            {
                // If the failure came before errorTitle was loaded, the dialog is shown with a
                // null title.
                this.ShowError(errorTitle,
                    string.Format(ERROR_TEMPLATE, ex.Message));
                // Each failure sets the name of the method it happened in.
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
                layoutChangeMobileNoMain = FindViewById<LinearLayout>(Resource.Id.layoutChangeMobileNoMain);
                imgChangeMobileNoBackBtn = FindViewById<ImageView>(Resource.Id.imgChangeMobileNoBackBtn);
                // Each handler is attached right after its lookup; a missing view id throws here
                // and lands in the catch, leaving the later controls unbound.
                imgChangeMobileNoBackBtn.Click += ImgChangeMobileNoBackBtn_Click;
                changeMobileResendOTPCodeBtn = FindViewById<Button>(Resource.Id.changeMobileResendOTPCodeBtn);
                changeMobileResendOTPCodeBtn.Click += ChangeMobileResendOTPCodeBtn_Click;
                changeMobileSubmitPhoneBtn = FindViewById<Button>(Resource.Id.changeMobileSubmitPhoneBtn);
                changeMobileSubmitPhoneBtn.Click += ChangeMobileSubmitPhoneBtn_Click;

                txtChangeMobileNumberOldNumber = FindViewById<EditText>(Resource.Id.txtChangeMobileNumberOldNumber);
                txtChangeMobileNumber = FindViewById<EditText>(Resource.Id.txtChangeMobileNumber);
                txtChangeMobileNumberCountryCode = FindViewById<EditText>(Resource.Id.txtChangeMobileNumberCountryCode);
                txtChangeMobileNumberOldCountryCode = FindViewById<EditText>(Resource.Id.txtChangeMobileNumberOldCountryCode);
                txtChangeMobileOTPToken = FindViewById<EditText>(Resource.Id.txtChangeMobileOTPToken);
                txtChangeMobileOTPTokenLayout = FindViewById<TextInputLayout>(Resource.Id.txtChangeMobileOTPTokenLayout);
                txtChangeMobileNumberOldNumberLayout = FindViewById<TextInputLayout>(Resource.Id.txtChangeMobileNumberOldNumberLayout);
                txtChangeMobileNumberLayout = FindViewById<TextInputLayout>(Resource.Id.txtChangeMobileNumberLayout);

                txtChangeMobileNumberOldCountryCodeLayout = FindViewById<TextInputLayout>(Resource.Id.txtChangeMobileNumberOldCountryCodeLayout);
                txtChangeMobileNumberCountryCodeLayout = FindViewById<TextInputLayout>(Resource.Id.txtChangeMobileNumberCountryCodeLayout);
                // Firebase and the listener start only after all views are found, because the
                // data-change handler writes into these fields.
                InitializeFirebase();
                InitDriverEventListener();
            }
            catch (Exception ex)
            {
                this.ShowError(errorTitle,
                    string.Format(ERROR_TEMPLATE, ex.Message));
                // Unlike OnCreate, these reports carry no property dictionary.
                Crashes.TrackError(ex);
            }
        }

        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                // currentUser is read once here; UpdateMobileNo reads firebaseAuth.CurrentUser
                // again at write time.
                currentUser = firebaseAuth.CurrentUser;
            }
            catch (Exception ex)
            {
                this.ShowError(errorTitle,
                    string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Driver Detail Event Listener fro firebase
        /// </summary>
        private void InitDriverEventListener()
        {
            // Without a connection no listener is created, and the old-number fields stay as the
            // layout left them.
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(this.Resources.GetString(Resource.String.errorTitle),
                            this.Resources.GetString(Resource.String.errorNoInternetConnection));
                return;
            }

            // With no signed-in user nothing subscribes, so SetUIFromModel never runs.
            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
                driverEventListener.Create(currentUser.Uid, true);
            }
        }
        /// <summary>
        /// Firebase cancelled event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            // The listener is the event sender and its Error carries the cause; a null Error gives
            // the template with an empty detail.
            if (sender != null && sender is DriverDetailEventListener)
            {
                var eventListner = sender as DriverDetailEventListener;
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, eventListner.Error?.Message));
            }
        }
        /// <summary>
        /// Firebase dta change event       
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverDetailEventListener)
                {
                    var eventListner = sender as DriverDetailEventListener;
                    // A null Value means no record for this uid; HasChildren further requires an
                    // object with fields before a DriverModel is built from it.
                    if (eventListner.Snapshot.Value != null)
                    {
                        if (eventListner.Snapshot.HasChildren)
                        {
                            var ds = eventListner.Snapshot;
                            // Each data change replaces CurrentDriverModel and refills the fields,
                            // including the new country code field the user may have edited.
                            CurrentDriverModel = new DriverModel(ds);
                            SetUIFromModel();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowError(errorTitle,
                    string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = nameof(DriverEventListener_DataChange);
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        /// <summary>
        /// Set UI with driver model
        /// </summary>
        private void SetUIFromModel()
        {
            string[] PhoneNo = null;
            try
            {
                if (CurrentDriverModel != null)
                {
                    // Worked example: "+91.9876543210" splits into "+91" and "9876543210"; the
                    // code goes into both country code fields and the number into the old-number
                    // field. Extra dots give more parts, of which only the first two are used.
                    if (!string.IsNullOrEmpty(CurrentDriverModel.Phone)
                         && CurrentDriverModel.Phone.Contains("."))
                    {
                        PhoneNo = CurrentDriverModel.Phone.Split('.');
                        // A trailing dot, as in "+91.", still splits into two parts, "+91" and "",
                        // so the old-number field is set empty.
                        if (PhoneNo != null && PhoneNo.Length >= 2)
                        {
                            txtChangeMobileNumberCountryCode.Text =
                                txtChangeMobileNumberOldCountryCode.Text = PhoneNo[0];
                            txtChangeMobileNumberOldNumber.Text = PhoneNo[1];
                        }
                    }
                    else
                    {
                        // A phone with no dot, including a null or empty one, goes whole into the
                        // old-number field and the country code fields are left unchanged.
                        txtChangeMobileNumberOldNumber.Text = CurrentDriverModel.Phone;
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowError(errorTitle,
                    string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = nameof(SetUIFromModel);
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        /// <summary>
        /// Show android alert dialog
        /// </summary>        
        private void ShowUpdateConfirmationDialog()
        {
            Android.App.AlertDialog.Builder alert;
            string btnTitle = this.Resources.GetString(Resource.String.errorOK);
            string title = this.Resources.GetString(Resource.String.errorInformation);
            string message = this.Resources.GetString(Resource.String.errorMobileNoUpdateMessage);
            try
            {
                alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(message);
                // The only button leads to settings, which finishes this activity.
                alert.SetNegativeButton(btnTitle, (senderAlert, args) =>
                {
                    StartSettingsActivity();
                    alert.Dispose();
                });
                Dialog dialog = alert.Create();
                dialog.Show();
            }
            catch (Exception ex)
            {
                this.ShowError(errorTitle,
                    string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = nameof(ShowUpdateConfirmationDialog);
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        /// <summary>
        /// Update UI Bases on the current view
        /// </summary>
        /// <param name="mobileView"></param>
        private void UpdateUI(ChangeMobileView mobileView)
        {
            // UpdateUI is not called at startup, so the layout's own visibility settings decide
            // what the first screen shows.
            switch (mobileView)
            {
                case ChangeMobileView.MobileNoView:
                    txtChangeMobileNumber.Visibility = ViewStates.Visible;
                    txtChangeMobileNumberOldNumber.Visibility = ViewStates.Visible;
                    txtChangeMobileNumberLayout.Visibility = ViewStates.Visible;
                    txtChangeMobileNumberOldNumberLayout.Visibility = ViewStates.Visible;

                    txtChangeMobileNumberCountryCode.Visibility = ViewStates.Visible;
                    txtChangeMobileNumberOldCountryCode.Visibility = ViewStates.Visible;
                    txtChangeMobileNumberOldCountryCodeLayout.Visibility = ViewStates.Visible;
                    txtChangeMobileNumberCountryCodeLayout.Visibility = ViewStates.Visible;

                    txtChangeMobileOTPToken.Visibility = ViewStates.Gone;
                    txtChangeMobileOTPTokenLayout.Visibility = ViewStates.Gone;
                    changeMobileResendOTPCodeBtn.Visibility = ViewStates.Gone;
                    break;
                // The code view hides every number field, so the number sent for verification
                // can't be edited until GoBack returns to the number view.
                case ChangeMobileView.PhoneVerfication:
                    txtChangeMobileNumberLayout.Visibility = ViewStates.Gone;
                    txtChangeMobileNumberOldNumberLayout.Visibility = ViewStates.Gone;
                    txtChangeMobileNumberOldNumber.Visibility = ViewStates.Gone;
                    txtChangeMobileNumber.Visibility = ViewStates.Gone;

                    txtChangeMobileNumberCountryCode.Visibility = ViewStates.Gone;
                    txtChangeMobileNumberOldCountryCode.Visibility = ViewStates.Gone;
                    txtChangeMobileNumberOldCountryCodeLayout.Visibility = ViewStates.Gone;
                    txtChangeMobileNumberCountryCodeLayout.Visibility = ViewStates.Gone;
                    

                    txtChangeMobileOTPToken.Visibility = ViewStates.Visible;
                    txtChangeMobileOTPTokenLayout.Visibility = ViewStates.Visible;
                    changeMobileResendOTPCodeBtn.Visibility = ViewStates.Visible;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Go Back based on the current view
        /// </summary>
        /// <param name="mobileView"></param>
        private void GoBack(ChangeMobileView mobileView)
        {
            // Back from the code view only switches the fields, keeping mVerificationId and
            // mResendToken.
            switch (mobileView)
            {
                case ChangeMobileView.MobileNoView:
                    StartSettingsActivity();
                    break;
                case ChangeMobileView.PhoneVerfication:
                    currentView = ChangeMobileView.MobileNoView;
                    UpdateUI(currentView);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Change Mobile submit button click 
        /// </summary>        
        private void ChangeMobileSubmitPhoneBtn_Click(object sender, EventArgs e)
        {
            switch (currentView)
            {
                case ChangeMobileView.MobileNoView:
                    // isValidForm marks the new-number field with an error when the number fails
                    // the pattern, and the request stops here.
                    if (!isValidForm())
                    {
                        return;
                    }
                    ValidatePhoneNumber();
                    break;
                case ChangeMobileView.PhoneVerfication:
                    // A verification id exists only after a code was sent; without one, submit
                    // does nothing in this view.
                    if (!string.IsNullOrEmpty(mVerificationId)
                      && !string.IsNullOrWhiteSpace(mVerificationId)
                      )
                    {
                        VerifyOTPCode();
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        ///  Validate the phone number
        /// </summary>
        private void ValidatePhoneNumber()
        {
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(this.Resources.GetString(Resource.String.errorTitle),
                            this.Resources.GetString(Resource.String.errorNoInternetConnection));
                return;
            }
            // Here the dot is left out: "+91" and "9876543210" give "+919876543210", the form
            // passed to Firebase.
            var phoneNumber = txtChangeMobileNumberCountryCode.Text + txtChangeMobileNumber.Text;
            // The new number is captured here, when its code is sent, so that an instant
            // verification or a later code writes the number that was verified. It is stored
            // as "code.number", the same dot form SetUIFromModel splits, so the database keeps
            // the dot.
            newMobileNo = txtChangeMobileNumberCountryCode.Text + "."
                                            + txtChangeMobileNumber.Text;

            // A fresh callbacks object is made for each request, and this activity's handlers are
            // attached to it before the request starts.
            InitPhoneAuthCallback();

            // The 60 with TimeUnit.Seconds is the timeout given to Firebase for this verification;
            // the activity is passed as the one the verification is tied to.
            PhoneAuthProvider.Instance.VerifyPhoneNumber(
                    phoneNumber,
                    60,
                    TimeUnit.Seconds,
                    this,
                    phoneAuthCallbacks);
        }
        /// <summary>
        /// Resend OTP code
        /// </summary>
        private void ChangeMobileResendOTPCodeBtn_Click(object sender, EventArgs e)
        {
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(this.Resources.GetString(Resource.String.errorTitle),
                                    this.Resources.GetString(Resource.String.errorNoInternetConnection));
                return;
            }            
            // The number is rebuilt from the fields, which are hidden in the code view;
            // newMobileNo is not changed here, so the value from ValidatePhoneNumber is what gets
            // written.
            var phoneNumber = txtChangeMobileNumberCountryCode.Text + txtChangeMobileNumber.Text;

            // Callbacks are created only if none exist, so a resend normally reuses the handlers
            // of the first request.
            if (phoneAuthCallbacks == null)
            {
                InitPhoneAuthCallback();
            }
            // mResendToken from the last code-sent event is passed so Firebase treats this as a
            // resend.
            PhoneAuthProvider.Instance.VerifyPhoneNumber(
                phoneNumber,
                60,
                TimeUnit.Seconds,
                this,
                phoneAuthCallbacks,
                mResendToken);
        }
        /// <summary>
        /// Register the phone authentication event
        /// </summary>
        public void InitPhoneAuthCallback()
        {            
            // Each call makes a new object and attaches the three handlers to it; the previous
            // object keeps its own handlers.
            phoneAuthCallbacks = new PhoneAuthCallbacks();
            phoneAuthCallbacks.VerificationCompletedEvent += PhoneAuthCallbacks_VerificationCompleted;
            phoneAuthCallbacks.CodeSentEvent += PhoneAuthCallbacks_CodeSentEvent;
            phoneAuthCallbacks.VerificationFailedEvent += PhoneAuthCallbacks_VerificationFailedEvent;
        }
        /// <summary>
        /// If phone auth verfication failed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhoneAuthCallbacks_VerificationFailedEvent(object sender, EventArgs e)
        {
            PhoneAuthCallbacks eventdata = null;
            if (sender is PhoneAuthCallbacks)
            {
                eventdata = sender as PhoneAuthCallbacks;
                // A failure without an exception shows nothing, and the view stays where it is.
                if (eventdata.VerficationException != null)
                {
                    ShowError(errorTitle,
                                    string.Format(ERROR_TEMPLATE, eventdata.VerficationException.Message));
                }
            }
        }

        /// <summary>
        /// If OTP code sent event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhoneAuthCallbacks_CodeSentEvent(object sender, EventArgs e)
        {
            PhoneAuthCallbacks eventdata = null;
            if (sender is PhoneAuthCallbacks)
            {
                eventdata = sender as PhoneAuthCallbacks;
                // Both values replace the previous request's, so after a resend VerifyOTPCode uses
                // the newest verification id.
                mResendToken = eventdata.mResendToken;
                mVerificationId = eventdata.mVerificationId;
                // Only this event moves the screen to code entry.
                currentView = ChangeMobileView.PhoneVerfication;
                UpdateUI(currentView);
            }
        }
        /// <summary>
        /// If phone auth vefication complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhoneAuthCallbacks_VerificationCompleted(object sender, EventArgs e)
        {
            PhoneAuthCallbacks eventdata = null;
            PhoneAuthCredential credential = null;
            if (sender is PhoneAuthCallbacks)
            {
                eventdata = sender as PhoneAuthCallbacks;
                // This fires when Firebase completes verification itself; the credential then
                // takes the same path as a typed code.
                credential = eventdata.authCredential;
                ApplyPhoneCredential(credential);
            }
        }

        /// <summary>
        /// async void lets event handlers call it without awaiting, so errors from the awaited
        /// update are shown and reported in this catch rather than escaping to the caller.
        /// </summary>
        private async void ApplyPhoneCredential(PhoneAuthCredential credential)
        {
            try
            {
                var user = firebaseAuth?.CurrentUser;
                // With no signed-in user or no credential it returns with no message.
                if (user == null || credential == null)
                {
                    return;
                }
                // The auth phone number changes first; UpdateMobileNo runs only after that
                // succeeds, so a rejected code never reaches the database.
                await user.UpdatePhoneNumberAsync(credential);
                UpdateMobileNo();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Verify submited token
        /// </summary>
        public void VerifyOTPCode()
        {
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(this.Resources.GetString(Resource.String.errorTitle),
                                   this.Resources.GetString(Resource.String.errorNoInternetConnection));
                return;
            }            
            string code = txtChangeMobileOTPToken.Text;
            // An empty code or a missing verification id leaves nothing to check, and the screen
            // stays as it is.
            if (!string.IsNullOrEmpty(code)
                && !string.IsNullOrWhiteSpace(code)
                && !string.IsNullOrEmpty(mVerificationId)
                && !string.IsNullOrWhiteSpace(mVerificationId)
                )
            {
               
                // The credential pairs the id from the code-sent event with the typed code;
                // whether they match is decided when ApplyPhoneCredential submits it.
                PhoneAuthCredential credential = PhoneAuthProvider.GetCredential(mVerificationId, code);
                ApplyPhoneCredential(credential);
            }
        }

        private void ImgChangeMobileNoBackBtn_Click(object sender, EventArgs e)
        {
            GoBack(currentView);
        }

        private bool isValidForm()
        {
            bool valid = true;
            bool isValidPhoneNumber = false;
            // Pattern: "+", 1 to 3 digits, a dot, 4 to 14 digits, then an optional "x" extension;
            // digits may be ASCII or Arabic-Indic (U+0660 to U+0669). "+91.9876543210" passes;
            // "91.9876543210" fails for lack of the plus.
            string PhoneNumberPattern = @"^\+[\u0660-\u06690-9]{1,3}\.[\u0660-\u06690-9]{4,14}(?:x.+)?$";
            // The dot joins the parts so the pattern can tell country code from number, the same
            // form newMobileNo stores.
            var phoneNumber = txtChangeMobileNumberCountryCode.Text + "."
                                            + txtChangeMobileNumber.Text;
            isValidPhoneNumber = Regex.IsMatch(phoneNumber, PhoneNumberPattern, RegexOptions.IgnoreCase);

            if (!isValidPhoneNumber)
            {
                txtChangeMobileNumber.Error = this.Resources.GetString(Resource.String.errorInvalidPhone);
                // valid starts true and only this check can clear it.
                if (valid)
                {
                    valid = false;
                }
            }

            return valid;
        }

        private void StartSettingsActivity()
        {
            // Finish removes this activity once settings starts, so back from settings doesn't
            // return here.
            StartActivity(typeof(ExpressSettingsActivity));
            this.Finish();
        }

        /// <summary>
        /// Update the mobile no
        /// </summary>
        private void UpdateMobileNo()
        {
            // When this check fails, ApplyPhoneCredential has already changed the auth phone
            // number, while the driver record keeps its old value.
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(this.Resources.GetString(Resource.String.errorTitle),
                                    this.Resources.GetString(Resource.String.errorNoInternetConnection));
                return;
            }
            // With no signed-in user nothing is written and no dialog appears.
            if (firebaseAuth != null && firebaseAuth.CurrentUser != null)
            {
                currentUser = firebaseAuth.CurrentUser;
                if (currentUser != null)
                {
                    // This writes newMobileNo, the dotted value captured when the code was sent.
                    // driverEventListener is missing when InitDriverEventListener found no
                    // signed-in user or no connection at startup; a new one still writes.
                    if (driverEventListener == null)
                    {
                        driverEventListener = new DriverDetailEventListener();
                    }
                    driverEventListener.UpdateMobile(currentUser.Uid, newMobileNo);
                }
                // The dialog's button is the route to settings after a successful change.
                ShowUpdateConfirmationDialog();
            }
        }
        /// <summary>
        /// Show android alert dialog
        /// </summary>        
        /// <param name="title"></param>
        /// <param name="errorMessage"></param>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string btnTitle = this.Resources.GetString(Resource.String.errorOK);

                // This uses the AndroidX builder, while the confirmation dialog uses
                // Android.App's; both dispose the builder from their button handler.
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(btnTitle, (senderAlert, args) =>
                {
                    alert.Dispose();
                });
                alert.Show();
            }
            catch (Exception ex)
            {
                // A failure while showing an error is only reported, so the catch blocks that call
                // ShowError don't raise a second exception.
                Crashes.TrackError(ex);
            }
        }
    }
}
