/*
 * Lets a signed-in driver change the account email. Save validates the form, reauthenticates with
 * the current email and password, updates the Firebase user's email, then signs in again with the
 * new email and the same password; each step is started only from the success callback of the step
 * before it. After that sign-in, the new email is written to the driver record through
 * DriverDetailEventListener, and a dialog sends the user to the login screen. Every Firebase
 * failure goes to one handler that shows the error message, and caught exceptions are shown in a
 * dialog and reported to App Center Crashes with errorProperties.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.App;
using Firebase.Auth;
using Firebase.Database;
using Microsoft.AppCenter.Crashes;

using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using ExpressDriver.EventListeners;
using AndroidX.AppCompat.Widget;
using System.Text.RegularExpressions;
using System.Text;

using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressChangeEmailActivity : AppCompatActivity
    {
        /// <summary>
        /// Composite format string; {0} receives the exception message, so an exception with
        /// message X produces this text ending in ":X".
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// These are the extra properties sent with Crashes.TrackError. Keys are added only when
        /// absent, so the first MethodName recorded stays for every later report from this activity
        /// instance.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        /// <summary>
        /// Title for every error dialog. OnCreate loads it from resources before the layout is set
        /// so that all later handlers can use it.
        /// </summary>
        string errorTitle;
        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;
        /// <summary>
        /// This is read again from FirebaseAuth.Instance after reauthentication and after the new
        /// sign-in, so later calls use the user object current at that point.
        /// </summary>
        FirebaseUser currentUser;
        /// <summary>
        /// DriverEventListener_DataChange fills this from the driver snapshot; here it is used only
        /// to prefill the current email field.
        /// </summary>
        DriverModel CurrentDriverModel;

        LinearLayout changeEmailRootView;
        ImageView changeEmailBackBtn;
        EditText txtChangeEmailEmail;
        EditText txtChangeEmailPassword;
        EditText txtChangeEmailNewEmail;
        Button btnChangeEmailSave;

        DriverDetailEventListener driverEventListener;
        /// <summary>
        /// The new email is captured when the email update succeeds, and both the second sign-in
        /// and the driver record update use this value.
        /// </summary>
        string userNewEmail;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // Dictionary.Add throws on a duplicate key, so the key is added only when it is
                // not already present.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", "ExpressChangePasswordActivity");
                }
                errorTitle = Resources.GetString(Resource.String.change_email_failed_title);
                SetContentView(Resource.Layout.express_change_email_layout);
                // ConnectUIControl catches its own exceptions, so a failure while binding views or
                // starting Firebase is reported there and never reaches the catch below.
                ConnectUIControl();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "OnCreate");
                }
                Crashes.TrackError(ex, errorProperties);
            }

        }

        private void ConnectUIControl()
        {
            try
            {
                changeEmailRootView = (LinearLayout)FindViewById(Resource.Id.changeEmailRootView);

                changeEmailBackBtn = (ImageView)FindViewById(Resource.Id.changeEmailBackBtn);
                changeEmailBackBtn.Click += ChangeEmailBackBtn_Click;

                btnChangeEmailSave = (Button)FindViewById(Resource.Id.btnChangeEmailSave);
                btnChangeEmailSave.Click += BtnChangeEmailSave_Click;

                txtChangeEmailEmail = (EditText)FindViewById(Resource.Id.txtChangeEmailEmail);
                txtChangeEmailPassword = (EditText)FindViewById(Resource.Id.txtChangeEmailPassword);
                txtChangeEmailNewEmail = (EditText)FindViewById(Resource.Id.txtChangeEmailNewEmail);
                // Firebase is set up first because InitDriverEventListener needs currentUser to
                // subscribe to the driver record.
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
        /// Starts the change flow. Validation errors are shown on the fields and stop here;
        /// otherwise a chain of Firebase tasks begins, and each one finishes in a callback rather
        /// than in this method.
        /// </summary>
        private void BtnChangeEmailSave_Click(object sender, EventArgs e)
        {
            bool validForm = isValidForm();
            if (!validForm)
            {
                return;
            }

            try
            {
                // One listener object receives both the completion and the failure of the
                // reauthentication task, and a failed task is reported through its Failure event.
                TaskCompletionListeners authCompletionListener = new TaskCompletionListeners();
                authCompletionListener.Failure += AuthCompletionListener_Failure;
                authCompletionListener.Complete += AuthCompletionListener_Complete;

                // Firebase requires a recent sign-in before sensitive account changes such as an
                // email update, so the user is reauthenticated with the current email and password
                // first.
                AuthCredential credential = EmailAuthProvider.GetCredential(txtChangeEmailEmail.Text, txtChangeEmailPassword.Text);
                currentUser.Reauthenticate(credential)
                    .AddOnCompleteListener(authCompletionListener)
                    .AddOnFailureListener(authCompletionListener);

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "BtnChangePasswordSave_Click");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Runs when reauthentication finishes. Only a successful task continues; an unsuccessful
        /// one does nothing here, because the failure listener registered on the same task shows
        /// the error.
        /// </summary>
        private void AuthCompletionListener_Complete(object sender, EventArgs e)
        {
            try
            {
                // The sender must be the TaskCompletionListeners instance that holds the finished
                // task; any other sender is ignored.
                if ((sender is TaskCompletionListeners) && (sender as TaskCompletionListeners).completeTask != null)
                {
                    var completeTask = (sender as TaskCompletionListeners).completeTask;
                    if (completeTask.IsSuccessful)
                    {
                        currentUser = FirebaseAuth.Instance.CurrentUser;

                        var updateEmailCompletionListener = new TaskCompletionListeners();
                        updateEmailCompletionListener.Complete += UpdateEmailCompletionListener_Complete;
                        updateEmailCompletionListener.Failure += AuthCompletionListener_Failure;

                        // The new email is read from the field at this moment, so it is whatever
                        // the field holds when reauthentication completes.
                        currentUser.UpdateEmail(txtChangeEmailNewEmail.Text)
                            .AddOnCompleteListener(updateEmailCompletionListener)
                            .AddOnFailureListener(updateEmailCompletionListener);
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
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Runs when the email update finishes. On success it signs in with the new email and the
        /// unchanged password, so the driver record is updated only after a sign-in with the new
        /// address succeeds.
        /// </summary>
        private void UpdateEmailCompletionListener_Complete(object sender, EventArgs e)
        {
            Android.Gms.Tasks.Task completeTask;
            TaskCompletionListeners signInCompletionListener = null;
            try
            {
                if ((sender is TaskCompletionListeners) && (sender as TaskCompletionListeners).completeTask != null)
                {
                    completeTask = (sender as TaskCompletionListeners).completeTask;
                    if (completeTask.IsSuccessful)
                    {
                        userNewEmail = txtChangeEmailNewEmail.Text;
                        signInCompletionListener = new TaskCompletionListeners();
                        // The sign-in uses the success listener and the Successful event instead
                        // of Complete, so its handler reads successResult rather than
                        // completeTask.
                        signInCompletionListener.Successful += SignInTaskCompletionListener_Success;
                        signInCompletionListener.Failure += AuthCompletionListener_Failure;

                        firebaseAuth.SignInWithEmailAndPassword(userNewEmail, txtChangeEmailPassword.Text)
                      .AddOnSuccessListener(signInCompletionListener)
                      .AddOnFailureListener(signInCompletionListener);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "UpdatePasswordCompletionListener_Complete");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        /// <summary>
        /// The last step of the flow, reached only after the sign-in with the new email has
        /// succeeded. It writes the new email to the driver record under the user's uid, then shows
        /// the confirmation dialog.
        /// </summary>
        private void SignInTaskCompletionListener_Success(object sender, EventArgs e)
        {
            try
            {
                if ((sender is TaskCompletionListeners) && (sender as TaskCompletionListeners).successResult != null)
                {
                    // The listener is null when no user was signed in at start, because
                    // InitDriverEventListener creates it only for a current user; in that case a
                    // new one is created just for this update.
                    if (driverEventListener == null)
                    {
                        driverEventListener = new DriverDetailEventListener();
                    }
                    firebaseAuth = FirebaseAuth.Instance;
                    currentUser = firebaseAuth.CurrentUser;
                    // When currentUser is null, the driver record is not updated, but the
                    // confirmation dialog is still shown.
                    if (currentUser != null)
                    {
                        driverEventListener.UpdateEmail(currentUser.Uid, userNewEmail);
                    }
                    ShowUpdateConfirmationDialog();
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "SignInTaskCompletionListener_Success");
                }
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The resource strings are read outside the try, so a failure reading them is caught by
        /// the caller's handler. Pressing OK opens the login screen and finishes this activity.
        /// </summary>
        private void ShowUpdateConfirmationDialog()
        {
            string okActionLabel = Resources.GetString(Resource.String.ok_action_label);
            string successTitle = Resources.GetString(Resource.String.update_email_success_title);
            string successMessage = Resources.GetString(Resource.String.change_email_success_message);
            try
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(successTitle);
                alert.SetMessage(successMessage);
                alert.SetNegativeButton(okActionLabel, (senderAlert, args) =>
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
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "ShowUpdateConfirmationDialog");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Failure handler shared by all three Firebase steps. It shows the exception message
        /// carried by the listener, or the default error text when the listener has none.
        /// </summary>
        private void AuthCompletionListener_Failure(object sender, EventArgs e)
        {
            string errMessage = Resources.GetString(Resource.String.defaultErrorMessage);
            try
            {
                if ((sender is TaskCompletionListeners) && (sender as TaskCompletionListeners).failureException != null)
                {
                    errMessage = (sender as TaskCompletionListeners).failureException.Message;
                }
                ShowError(errorTitle, errMessage);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "AuthCompletionListener_Failure");
                }
                Crashes.TrackError(ex, errorProperties);
            }

        }

        /// <summary>
        /// Checks the new email and password fields and sets an Error message on each bad field.
        /// Every check runs, so all problems show at once, and the result is false if any check
        /// failed.
        /// </summary>
        private bool isValidForm()
        {
            string emailPattern = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
            bool isValid = true;
            bool isMatch = false;
            string formValue;

            formValue = txtChangeEmailNewEmail.Text;
            // IsNullOrWhiteSpace already covers the empty case, so input made only of spaces is
            // rejected too.
            if (string.IsNullOrEmpty(formValue) || string.IsNullOrWhiteSpace(formValue))
            {
                txtChangeEmailNewEmail.Error = Resources.GetString(Resource.String.email_invalid);
                if (isValid)
                {
                    isValid = false;
                }
            }

            formValue = txtChangeEmailPassword.Text;
            if (string.IsNullOrEmpty(formValue) || string.IsNullOrWhiteSpace(formValue))
            {
                txtChangeEmailPassword.Error = Resources.GetString(Resource.String.password_invalid);
                if (isValid)
                {
                    isValid = false;
                }
            }

            // The pattern check runs even after the empty check has failed, so for an empty new
            // email the Error set above is replaced by the email prompt text.
            formValue = txtChangeEmailNewEmail.Text;
            isMatch = Regex.IsMatch(formValue, emailPattern, RegexOptions.IgnoreCase);
            if (!isMatch)
            {
                txtChangeEmailNewEmail.Error = Resources.GetString(Resource.String.enter_email_prompt);
                if (isValid)
                {
                    isValid = false;
                }
            }
            return isValid;
        }
        #region Navigation Events

        private void ChangeEmailBackBtn_Click(object sender, EventArgs e)
        {
            StartSettingsActivity();
        }

        /// <summary>
        /// Back navigation starts the settings activity and finishes this one, so it does not stay
        /// on the back stack.
        /// </summary>
        private void StartSettingsActivity()
        {
            StartActivity(typeof(ExpressSettingsActivity));
            Finish();
        }

        /// <summary>
        /// The login screen replaces this activity, and finishing removes it from the back stack.
        /// </summary>
        private void StartLoginActivity()
        {
            StartActivity(typeof(ExpressLoginActivity));
            Finish();
        }

        #endregion

        /// <summary>
        /// currentUser stays null when nobody is signed in, and then InitDriverEventListener skips
        /// the subscription.
        /// </summary>
        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                currentUser = firebaseAuth.CurrentUser;
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        #region EventListener 
        /// <summary>
        /// Subscribes to the signed-in driver's record by uid. DataChange fills the form, and
        /// Cancelled shows the listener's error.
        /// </summary>
        private void InitDriverEventListener()
        {
            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
                driverEventListener.Create(currentUser.Uid, false);
            }
        }

        private void SetUIFromModel()
        {
            if (CurrentDriverModel != null)
            {
                txtChangeEmailEmail.Text = CurrentDriverModel.Email;
            }
        }
        /// <summary>
        /// The null-conditional keeps a missing Error from throwing; string.Format then puts an
        /// empty detail into the template.
        /// </summary>
        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null)
            {
                if (sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener driverListener = sender as DriverDetailEventListener;
                    ShowError(errorTitle, string.Format(ERROR_TEMPLATE, driverListener.Error?.Message));
                }
            }
        }
        /// <summary>
        /// A DriverModel is built only from a snapshot that has a value and child nodes, so an
        /// empty record leaves the form unchanged.
        /// </summary>
        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    if (sender is DriverDetailEventListener)
                    {
                        DriverDetailEventListener driverListener = sender as DriverDetailEventListener;
                        if (driverListener.Snapshot.Value != null && driverListener.Snapshot.HasChildren)
                        {
                            DataSnapshot snapshot = driverListener.Snapshot;
                            CurrentDriverModel = new DriverModel(snapshot);
                            SetUIFromModel();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "DriverEventListener_DataChange");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        #endregion

        /// <summary>
        /// Shows a dialog with a single button that closes it. If building the dialog fails, the
        /// exception is only tracked, so ShowError never calls itself.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string okActionLabel = Resources.GetString(Resource.String.ok_action_label);
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(okActionLabel, (senderAlert, args) =>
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
    }
}
