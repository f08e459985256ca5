/*
 * Lets a user ask Firebase Authentication for a password-reset email and then sends them back to
 * the login screen. OnCreate sets the layout. ConnectUIControl wires the back and continue buttons
 * and then calls InitializeFirebase, so firebaseAuth is assigned before any click can use it. On
 * continue, the email is validated, connectivity is checked and a progress dialog is shown.
 * SendPasswordResetEmail is then called with one TaskCompletionListeners instance attached as both
 * its success and its failure listener. Each callback closes the progress dialog before showing a
 * result, and errors are shown in an alert and reported to App Center Crashes with errorProperties
 * as context.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Google.Android.Material.TextField;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressResetPasswordActivity : AppCompatActivity
    {
        /// <summary>
        /// {0} receives an exception message; every catch in this class that shows an unexpected
        /// error uses this template.
        /// </summary>
        const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";

        #region Declaration

        /// <summary>
        /// Extra context sent with Crashes.TrackError. ClassName is added once in OnCreate, and
        /// MethodName is added by OnCreate's catch or overwritten by ShowError's catch.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        #region Firebase

        /// <summary>
        /// The builder and dialog of the progress spinner are non-null only between
        /// ShowProgressDialogue and CloseProgressDialogue.
        /// </summary>
        private AndroidX.AppCompat.App.AlertDialog.Builder alert;
        private AndroidX.AppCompat.App.AlertDialog alertDialog;
        private FirebaseApp firebaseApp;
        private FirebaseAuth firebaseAuth;
        private FirebaseDatabase firebaseDatabase;
        #endregion

        #region Common Variable
        /// <summary>
        /// Loaded from resources in OnCreate and used as the title of unexpected-error alerts.
        /// </summary>
        string errorTitle;
        #endregion
        #region UI COntrol
        private ImageView imgForgetPasswordBackBtn;
        private TextInputLayout txtForgetPasswordEmail;
        private Button btnForgetPasswordContinue;
        #endregion
        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // The ContainsKey check keeps Add from throwing when the key already exists.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", nameof(ExpressResetPasswordActivity));
                }
                errorTitle = Resources.GetString(Resource.String.generic_error_title);
                // The layout must be set before ConnectUIControl, because FindViewById looks up
                // views in it.
                SetContentView(Resource.Layout.express_reset_password_activity);
                ConnectUIControl();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                // MethodName is added only when absent, so a value that is already present is
                // kept.
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "OnCreate");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        private void ConnectUIControl()
        {
            txtForgetPasswordEmail = FindViewById<TextInputLayout>(Resource.Id.txtForgetPasswordEmail);
            imgForgetPasswordBackBtn = FindViewById<ImageView>(Resource.Id.imgForgetPasswordBackBtn);
            imgForgetPasswordBackBtn.Click += ImgForgetPasswordBackBtn_Click;

            btnForgetPasswordContinue = FindViewById<Button>(Resource.Id.btnForgetPasswordContinue);
            btnForgetPasswordContinue.Click += BtnForgetPasswordContinue_Click;

            // Firebase is initialised after the click handlers are attached; the handlers read
            // firebaseAuth only when the user clicks.
            InitializeFirebase();
        }

        /// <summary>
        /// Returns false and sets an error text on the email layout when the field is blank or
        /// fails the pattern; otherwise it returns true.
        /// </summary>
        private bool isValidForm()
        {
            bool valid = true;
            const string MatchEmailPattern =
            @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";

            string inputEmail = txtForgetPasswordEmail.EditText.Text;
            // IsNullOrWhiteSpace already covers null and empty, so "   " also takes this branch
            // and gets the empty-address message.
            if (String.IsNullOrEmpty(inputEmail) || String.IsNullOrWhiteSpace(inputEmail))
            {
                txtForgetPasswordEmail.Error = Resources.GetString(Resource.String.empty_email_address_error);
                if (valid)
                {
                    valid = false;
                }
            }
            else
            {
                var isEmail = Regex.IsMatch(inputEmail, MatchEmailPattern, RegexOptions.IgnoreCase);
                if (!isEmail)
                {
                    txtForgetPasswordEmail.Error = Resources.GetString(Resource.String.invalid_email_address_error);
                    if (valid)
                    {
                        valid = false;
                    }
                }
            }
            return valid;
        }

        private void BtnForgetPasswordContinue_Click(object sender, EventArgs e)
        {
            // Validation runs first, so an invalid address triggers neither the connectivity check
            // nor a network request.
            if (!isValidForm())
            {
                return;
            }

            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(
                    Resources.GetString(Resource.String.generic_error_title),
                    Resources.GetString(Resource.String.check_internet_connection)
                );
                return;
            }

            string emailAddress = txtForgetPasswordEmail.EditText.Text;
            if (!String.IsNullOrEmpty(emailAddress) && !String.IsNullOrWhiteSpace(emailAddress))
            {
                ShowProgressDialogue();
                // One listener object is attached for both outcomes, so each handler receives it
                // as sender and the failure handler can read failureException from it.
                var resetPasswordTaskCompletionListener = new TaskCompletionListeners();
                resetPasswordTaskCompletionListener.Successful += ResetPasswordTaskCompletionListener_Success;
                resetPasswordTaskCompletionListener.Failure += ResetPasswordTaskCompletionListener_Failure;
                // The progress dialog shown above stays open until one of the two handlers calls
                // CloseProgressDialogue.
                firebaseAuth.SendPasswordResetEmail(emailAddress)
                    .AddOnSuccessListener(resetPasswordTaskCompletionListener)
                    .AddOnFailureListener(resetPasswordTaskCompletionListener);
            }

        }

        private void ResetPasswordTaskCompletionListener_Failure(object sender, EventArgs e)
        {
            string failureErrorTemplate = Resources.GetString(Resource.String.reset_password_generic_error);
            string errorMessage;
            string defaultMessage = Resources.GetString(Resource.String.reset_password_default_error);
            string title = Resources.GetString(Resource.String.reset_password_generici_error_title);

            try
            {
                CloseProgressDialogue();
                // When the sender carries an exception, its message is inserted into the resource
                // template; otherwise the default resource text is shown.
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).failureException != null)
                {
                    errorMessage = string.Format(failureErrorTemplate, (sender as TaskCompletionListeners).failureException.Message);
                }
                else
                {
                    errorMessage = defaultMessage;
                }
                ShowError(title, errorMessage);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void ResetPasswordTaskCompletionListener_Success(object sender, EventArgs e)
        {
            string okButtonText = Resources.GetString(Resource.String.ok_generic_text);
            string title = Resources.GetString(Resource.String.reset_password_generici_error_title);
            string successInfoTemplate = Resources.GetString(Resource.String.reset_password_success);
            string displayEmail = string.Empty;

            try
            {
                CloseProgressDialogue();
                string emailAddress = txtForgetPasswordEmail.EditText.Text;
                if (!String.IsNullOrEmpty(emailAddress) || !String.IsNullOrWhiteSpace(emailAddress))
                {
                    displayEmail = emailAddress.Substring(0, 3) + "********";
                }
                string infoMessage = string.Format(successInfoTemplate, displayEmail);
                var alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(infoMessage);
                // Pressing OK starts the login activity and finishes this one.
                alert.SetNegativeButton(okButtonText, (senderAlert, args) =>
                {
                    StartLoginActivity();
                    alert.Dispose();
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void ImgForgetPasswordBackBtn_Click(object sender, EventArgs e)
        {
            StartLoginActivity();
        }

        /// <summary>
        /// Finish removes this activity from the back stack, so pressing back from login does not
        /// return here.
        /// </summary>
        private void StartLoginActivity()
        {
            StartActivity(typeof(ExpressLoginActivity));
            Finish();
        }

        /// <summary>
        /// Failures are shown and reported instead of thrown, so OnCreate carries on; only
        /// firebaseAuth is read by this activity's handlers.
        /// </summary>
        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows an alert with a single OK button that disposes the builder. If building or showing
        /// fails, the exception is reported with MethodName set to ShowError, replacing any earlier
        /// value.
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
                errorProperties["MethodName"] = "ShowError";
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// SetCancelable(false) stops the user from dismissing the spinner while the request is
        /// pending; the builder and dialog are kept in fields for CloseProgressDialogue.
        /// </summary>
        private void ShowProgressDialogue()
        {
            alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.progress_dialog);
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }

        /// <summary>
        /// Does nothing when no progress dialog is shown; clearing both fields lets a later
        /// ShowProgressDialogue start again from null.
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
    }
}
