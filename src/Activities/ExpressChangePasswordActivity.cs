/*
 * Runs a screen where a signed-in driver changes their Firebase password. On create it binds the
 * layout's fields and buttons, fetches the current user and subscribes to the driver's record so
 * the email field can be filled from it. Pressing save validates the form, checks connectivity,
 * then chains three Firebase tasks: reauthenticate with the email and current password, update the
 * password, and sign in again with the new password. Each step starts the next only from its
 * success handler, and failures in any step share one handler that shows the exception message.
 * Success shows a dialog whose button returns to the settings screen.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Firebase.Auth;
using Firebase.Database;
using Java.Lang;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AlertDialog = Android.App.AlertDialog;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// Not a launcher entry and kept in the back stack; it leaves the stack through Finish in
    /// StartSettingsActivity.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressChangePasswordActivity : AppCompatActivity
    {
        #region Variables
        /// <summary>
        /// Extra properties sent with each tracked crash; "ClassName" is added once in OnCreate,
        /// and "MethodName" is added only by the first handler that catches an error, so later
        /// errors on this instance keep that first name.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        /// <summary>
        /// Shared body for unexpected-error dialogs; {0} receives the caught exception's message.
        /// </summary>
        const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// Read from resources in OnCreate before the layout is set, so the catch blocks that run
        /// after that point have a title to show.
        /// </summary>
        string errorTitle;

        #region UI variables
        LinearLayout changePasswordRootView;
        ImageView changePasswordBackBtn;
        EditText txtChangePasswordEmail;
        EditText txtChangePasswordCurrentPassword;
        EditText txtChangePasswordNewPassword;
        EditText txtChangePasswordConfirmPassword;
        Button btnChangePasswordSave;
        #endregion

        #region firebase variables
        /// <summary>
        /// Listener on the driver's database record; its DataChange fills CurrentDriverModel and
        /// the email field.
        /// </summary>
        DriverDetailEventListener driverEventListener;
        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;
        /// <summary>
        /// Set in InitializeFirebase, replaced by AppDataHelper.GetCurrentUser in
        /// InitDriverEventListener, and refreshed again after a successful reauthentication.
        /// </summary>
        FirebaseUser currentUser;
        #endregion

        #region Data Models
        /// <summary>
        /// Built from the driver snapshot; only its Email is used here, to prefill the email field.
        /// </summary>
        DriverModel CurrentDriverModel;
        #endregion

        #endregion
        #region initialize activity events

        /// <summary>
        /// Order matters: the error title is read before anything that may fail, and the layout
        /// must be set before ConnectUIControl looks up its views.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // The check keeps Add from throwing on a duplicate key if OnCreate runs again on
                // the same instance.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", nameof(ExpressChangePasswordActivity));
                }
                errorTitle = this.Resources.GetString(Resource.String.label_error_title_alert_message);
                SetContentView(Resource.Layout.ExpressChangePasswordActivity);
                ConnectUIControl();
            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(OnCreate));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Looks up every view, wires the back and save buttons, then starts Firebase setup and the
        /// driver subscription; a missing view id makes the cast or the Click subscription throw
        /// and the error dialog is shown instead.
        /// </summary>
        private void ConnectUIControl()
        {
            try
            {
                changePasswordRootView = (LinearLayout)FindViewById(Resource.Id.changePasswordRootView);
                changePasswordBackBtn = (ImageView)FindViewById(Resource.Id.changePasswordBackBtn);
                changePasswordBackBtn.Click += ChangePasswordBackBtn_Click;
                btnChangePasswordSave = (Button)FindViewById(Resource.Id.btnChangePasswordSave);
                btnChangePasswordSave.Click += BtnChangePasswordSave_Click;

                txtChangePasswordEmail = (EditText)FindViewById(Resource.Id.txtChangePasswordEmail);
                txtChangePasswordCurrentPassword = (EditText)FindViewById(Resource.Id.txtChangePasswordCurrentPassword);
                txtChangePasswordNewPassword = (EditText)FindViewById(Resource.Id.txtChangePasswordNewPassword);
                txtChangePasswordConfirmPassword = (EditText)FindViewById(Resource.Id.txtChangePasswordConfirmPassword);
                // Firebase must be set up before the driver listener, which reads the current
                // user.
                InitializeFirebase();
                InitDriverEventListener();
            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, null);
            }
        }
        #endregion

        #region Button events
        /// <summary>
        /// First link of the password change chain; nothing reaches Firebase unless isValidForm
        /// passes and a connection is present.
        /// </summary>
        private void BtnChangePasswordSave_Click(object sender, EventArgs e)
        {
            if (!isValidForm())
            {
                return;
            }

            try
            {
                // Without a connection the timeout message is shown and no task is started.
                bool isConnection = UtilityHelper.CheckInternetConnection(ApplicationContext);
                if (isConnection == false)
                {
                    ShowError(this.Resources.GetString(Resource.String.label_error_title_alert_message), this.Resources.GetString(Resource.String.label_Error_Timeout));
                    return;
                }
                // One listener object receives both outcomes of the reauthentication task, so its
                // Complete and Failure events each get their own handler.
                TaskCompletionListeners authLisent = new TaskCompletionListeners();
                authLisent.Failure += AuthCompletionListener_Failure;
                authLisent.Complete += AuthCompletionListener_Complete;


                // The credential uses the email field's current text, which the driver record
                // prefills but the user can still edit.
                var emailAuthCredentials = EmailAuthProvider.GetCredential(txtChangePasswordEmail.Text, txtChangePasswordCurrentPassword.Text);
                currentUser.Reauthenticate(emailAuthCredentials)
                    .AddOnCompleteListener(authLisent)
                    .AddOnFailureListener(authLisent);

            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(BtnChangePasswordSave_Click));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Second link: after reauthentication it starts UpdatePassword with the new password text.
        /// </summary>
        private void AuthCompletionListener_Complete(object sender, EventArgs e)
        {
            try
            {
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).completeTask != null)
                {
                    var completeTask = (sender as TaskCompletionListeners).completeTask;
                    // An unsuccessful task does nothing here; that case is left to the Failure
                    // event registered on the same listener.
                    if (completeTask.IsSuccessful == true)
                    {
                        // Re-reads the signed-in user from FirebaseAuth after reauthentication
                        // before calling UpdatePassword on it.
                        currentUser = FirebaseAuth.Instance.CurrentUser;
                        var passwordchangeTaskListener = new TaskCompletionListeners();
                        passwordchangeTaskListener.Complete += UpdatePasswordCompletionListener_Complete;
                        passwordchangeTaskListener.Failure += AuthCompletionListener_Failure;
                        currentUser.UpdatePassword(txtChangePasswordNewPassword.Text)
                            .AddOnCompleteListener(passwordchangeTaskListener)
                            .AddOnFailureListener(passwordchangeTaskListener);
                    }
                }

            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(AuthCompletionListener_Complete));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Shared failure handler for all three Firebase steps; it shows the task's exception
        /// message, or a generic update-error text when the listener holds no exception.
        /// </summary>
        private void AuthCompletionListener_Failure(object sender, EventArgs e)
        {
            string errorMessage = this.Resources.GetString(Resource.String.label_error_updating_record);
            try
            {
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).failureException != null)
                {
                    errorMessage = (sender as TaskCompletionListeners).failureException.Message;
                }
                ShowError(errorTitle, errorMessage);
            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(AuthCompletionListener_Failure));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Third link: once the password is updated, it signs in again with the email field and the
        /// new password to confirm the new credentials work.
        /// </summary>
        private void UpdatePasswordCompletionListener_Complete(object sender, EventArgs e)
        {
            try
            {
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).completeTask != null)
                {
                    var completeTask = (sender as TaskCompletionListeners).completeTask;
                    if (completeTask.IsSuccessful == true)
                    {
                        // Only a success listener and a failure listener are attached here, so
                        // Successful rather than Complete drives the next step.
                        var signInCompletionListener = new TaskCompletionListeners();
                        signInCompletionListener.Successful += SignInTaskCompletionListener_Success;
                        signInCompletionListener.Failure += AuthCompletionListener_Failure;
                        firebaseAuth.SignInWithEmailAndPassword(txtChangePasswordEmail.Text, txtChangePasswordNewPassword.Text)
                            .AddOnSuccessListener(signInCompletionListener)
                            .AddOnFailureListener(signInCompletionListener);
                    }
                }

            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(UpdatePasswordCompletionListener_Complete));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Last link: the confirmation dialog appears only when the sign-in produced a result
        /// object.
        /// </summary>
        private void SignInTaskCompletionListener_Success(object sender, EventArgs e)
        {
            try
            {
                if (sender is TaskCompletionListeners && (sender as TaskCompletionListeners).successResult != null)
                {
                    ShowUpdateConfirmationDialog();
                }
            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(SignInTaskCompletionListener_Success));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        #endregion
        #region Firebase
        /// <summary>
        /// Caches the database handle, the auth instance and its current user; errors are reported
        /// to crash tracking without method properties.
        /// </summary>
        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                currentUser = firebaseAuth.CurrentUser;
            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, null);
            }
        }

        /// <summary>
        /// Subscribes to the signed-in driver's record so the email field can be prefilled; without
        /// a connection or a current user no subscription is made.
        /// </summary>
        private void InitDriverEventListener()
        {
            bool isConnection = UtilityHelper.CheckInternetConnection(ApplicationContext);
            if (isConnection == false)
            {
                ShowError(this.Resources.GetString(Resource.String.label_error_title_alert_message), this.Resources.GetString(Resource.String.label_Error_Timeout));
                return;
            }
            currentUser = AppDataHelper.GetCurrentUser();
            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
                // The user id is fetched again from AppDataHelper rather than taken from
                // currentUser.
                driverEventListener.Create(AppDataHelper.GetCurrentUser().Uid, false);
            }
        }
        #endregion
        #region UI control method
        /// <summary>
        /// Copies the stored email into the email field; a null model leaves the field as it is.
        /// </summary>
        private void SetUIFromModel()
        {
            if (CurrentDriverModel != null)
            {
                this.txtChangePasswordEmail.Text = CurrentDriverModel.Email;
            }
        }
        #endregion

        #region firebase Listeners

        /// <summary>
        /// Shows the database error's message in the error template; a null Error leaves the {0}
        /// slot empty.
        /// </summary>
        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverDetailEventListener)
            {
                DriverDetailEventListener driverDetailEvent = sender as DriverDetailEventListener;
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, driverDetailEvent.Error?.Message));
            }
        }
        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener driverDetailEvent = sender as DriverDetailEventListener;
                    // A snapshot with no value or no children is skipped, so CurrentDriverModel
                    // and the email field keep their previous state.
                    if (driverDetailEvent.Snapshot.Value != null && driverDetailEvent.Snapshot.HasChildren == true)
                    {
                        Firebase.Database.DataSnapshot data = driverDetailEvent.Snapshot;
                        CurrentDriverModel = new DriverModel(data);
                        SetUIFromModel();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(DriverEventListener_DataChange));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        #endregion
        #region Back button method
        private void ChangePasswordBackBtn_Click(object sender, EventArgs e)
        {
            StartSettingsActivity();
        }

        #endregion

        #region helper methods
        /// <summary>
        /// Finish removes this screen after starting settings, so Back from settings does not
        /// return to the password form.
        /// </summary>
        private void StartSettingsActivity()
        {
            StartActivity(typeof(ExpressSettingsActivity));
            this.Finish();
        }

        /// <summary>
        /// Public so other code can reuse this dialog; it builds an AndroidX alert with a single OK
        /// button that only disposes the builder, and a failure while showing is tracked rather
        /// than rethrown.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string cancelButtonText = this.Resources.GetString(Resource.String.label_dialog_button_text_ok);
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(cancelButtonText, (senderAlert, args) =>
                {
                    alert.Dispose();
                });
                alert.Show();
            }
            catch (System.Exception ex)
            {
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(ShowError));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Uses the platform AlertDialog from the alias; its OK button goes to settings, which also
        /// finishes this activity.
        /// </summary>
        private void ShowUpdateConfirmationDialog()
        {
            // Strings are read outside the try, so a missing resource here throws to the caller,
            // SignInTaskCompletionListener_Success, whose catch reports it.
            string cancelButtonText = Resources.GetString(Resource.String.label_dialog_button_text_ok);
            string title = this.Resources.GetString(Resource.String.label_Dialog_Password_updated_title);
            string msg = this.Resources.GetString(Resource.String.label_Dialog_Password_updated_description);
            try
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(msg);
                alert.SetNegativeButton(cancelButtonText, (senderAlert, args) =>
                {
                    StartSettingsActivity();
                    alert.Dispose();
                });
                AlertDialog dialog = alert.Create();
                dialog.Show();
            }
            catch (System.Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(ShowUpdateConfirmationDialog));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Runs every check, not stopping at the first failure, so all field errors appear at once;
        /// the result is false when any check fails.
        /// </summary>
        private bool isValidForm()
        {
            // Needs at least two digits anywhere, a letter from the listed ranges, a match for the
            // uppercase class, one character that is neither a listed letter nor a digit, and
            // eight or more characters in all. "Ab1!x2yz" passes: eight characters, digits 1 and
            // 2, letters, and "!"; "abcdefg1" fails, having one digit and no symbol.
            string pwFormat = @"^(?=(.*\d){2})(?=.*[\u0621-\u064A\u0660-\u0669a-zA-Za-z])(?=.*[\u0621-\u064A\u0660-\u0669A-Z])(?=.*[^\u0621-\u064A\u0660-\u0669a-zA-Z\d]).{8,}$";
            bool isValid = true;
            bool IsPassWordMachFormat = false;
            string value = txtChangePasswordCurrentPassword.Text;
            // IsNullOrWhiteSpace also covers the empty case, so "   " is rejected like "".
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
            {
                txtChangePasswordCurrentPassword.Error = this.Resources.GetString(Resource.String.label_error_message_validate_password);
                if (isValid)
                {
                    isValid = false;
                }

            }
            value = txtChangePasswordNewPassword.Text;
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
            {
                txtChangePasswordNewPassword.Error = this.Resources.GetString(Resource.String.label_error_message_validate_new_password);
                if (isValid)
                {
                    isValid = false;
                }
            }
            value = txtChangePasswordConfirmPassword.Text;
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
            {
                txtChangePasswordConfirmPassword.Error = this.Resources.GetString(Resource.String.label_error_message_validate_confirm_new_password);
                if (isValid)
                {
                    isValid = false;
                }
            }
            string password = txtChangePasswordNewPassword.Text;
            string cpassword = txtChangePasswordConfirmPassword.Text;
            // Ordinal comparison means the two entries must match exactly, character for character
            // and in case.
            var comparedVal = string.Compare(password, cpassword, StringComparison.Ordinal);
            // When the entries differ, the format check is skipped and only the mismatch error is
            // shown.
            if (comparedVal != 0)
            {
                txtChangePasswordConfirmPassword.Error = this.Resources.GetString(Resource.String.label_error_message_validate_password_notmach);
                if (isValid)
                {
                    isValid = false;
                }

            }
            else
            {
                // Runs only when both entries are equal. If both are empty they compare equal and
                // the empty text fails the pattern, so the format message replaces the
                // empty-new-password error set above.
                IsPassWordMachFormat = Regex.IsMatch(password, pwFormat, RegexOptions.IgnoreCase);
                if (!IsPassWordMachFormat)
                {
                    txtChangePasswordNewPassword.Error = this.Resources.GetString(Resource.String.label_error_message_validate_password_notmatch);
                    if (isValid)
                    {
                        isValid = false;
                    }

                }
            }
            return isValid;
        }
        #endregion
    }
}
