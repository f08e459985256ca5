/*
 * Shows a contact list loaded from a Firebase database listener, sends the user's typed feedback
 * as a plain-text email request, and opens a WhatsApp chat with a prefilled greeting. OnCreate
 * inflates the layout and calls ConnectUIControl, which wires the buttons, binds the adapter to
 * contactusList and then starts the listener. Each DataChange event clears and refills
 * contactusList and then notifies the adapter. Most failures show a dialog built from
 * ERROR_TEMPLATE and are reported to App Center Crashes. The back button detaches the listener and
 * handlers before opening the settings activity and finishing this one.
 */
#pragma warning disable CS0618 // Type or member is obsolete
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using ExpressDriver.Adapter;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Firebase.Database;
using Java.Net;
using Microsoft.AppCenter.Crashes;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// MainLauncher is false, so this activity is never an entry point; NoHistory false keeps it on
    /// the back stack until StartSettingsActivity calls Finish.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", MainLauncher = false, NoHistory = false, Theme = "@style/ExpressTheme")]
    public class ExpressContactusActivity : AppCompatActivity
    {
        /// <summary>
        /// {0} receives the exception message, so a message "boom" yields "...following
        /// detail:boom" with no space after the colon.
        /// </summary>
        const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// alert and alertDialog hold the progress dialog between ShowProgressDialogue and
        /// CloseProgressDialogue and are reset to null when it closes; ShowError uses its own local
        /// builder of the same name.
        /// </summary>
        private AlertDialog.Builder alert;
        private AlertDialog alertDialog;
        string errorTitle;
        ImageView contactusBackBtn;
        /// <summary>
        /// The "ClassName" entry is added once in ConnectUIControl, while "MethodName" is
        /// overwritten by whichever handler failed last.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        ContactusEventListener contactusEventListener;
        /// <summary>
        /// Created in ConnectUIControl and handed to the adapter, then cleared and refilled on
        /// every DataChange.
        /// </summary>
        List<ContactusModel> contactusList;
        ExpressContactusViewAdapter contactusViewAdapter;
        ListView contactusContactList;
        Button btnContactusSendFeedBack;
        Button btnContactusContactusViaWhatsup;
        EditText txtContactusfeedback;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // errorTitle is read first so the catch below can use it; if GetString throws
                // here, errorTitle is still null and the dialog has no title.
                errorTitle = Resources.GetString(Resource.String.error_dialog_title);

                SetContentView(Resource.Layout.activity_contactus);
                // ConnectUIControl catches its own exceptions, so its failures never reach this
                // catch.
                ConnectUIControl();

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                // errorProperties is shared by every handler and never cleared. Each failure
                // sets "MethodName" to the method it happened in.
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "OnCreate";
                }
                Crashes.TrackError(ex, errorProperties);

            }
        }

        private void ConnectUIControl()
        {
            try
            {
                // The list must exist before the adapter is constructed with it a few lines below.
                contactusList = new List<ContactusModel>();
                // ContainsKey guards Add, which would throw on a duplicate key if this method ran
                // a second time.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", "ExpressContactusActivity");
                }
                contactusBackBtn = FindViewById<ImageView>(Resource.Id.contactusBackBtn);
                contactusBackBtn.Click += ContactusBackBtn_Click;
                txtContactusfeedback = FindViewById<EditText>(Resource.Id.txtContactusfeedback);
                btnContactusSendFeedBack = FindViewById<Button>(Resource.Id.btnContactusSendFeedBack);
                btnContactusSendFeedBack.Click += BtnContactusSendFeedBack_Click;
                btnContactusContactusViaWhatsup = FindViewById<Button>(Resource.Id.btnContactusContactusViaWhatsup);
                btnContactusContactusViaWhatsup.Click += BtnContactusContactusViaWhatsup_Click;
                contactusViewAdapter = new ExpressContactusViewAdapter(this, contactusList);
                contactusContactList = FindViewById<ListView>(Resource.Id.contactusContactList);
                contactusContactList.Adapter = contactusViewAdapter;
                // The listener starts last, after the adapter is attached, so the first DataChange
                // finds both the list and the adapter ready; exceptions from it land in this
                // method's catch.
                InitContactusEventListener();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ConnectUIControl";
                }
                Crashes.TrackError(ex, errorProperties);

            }
        }

        /// <summary>
        /// Has no try/catch of its own and relies on the caller's.
        /// </summary>
        private void InitContactusEventListener()
        {
            contactusEventListener = new ContactusEventListener();
            contactusEventListener.DataChange += ContactusEventListener_DataChange;
            contactusEventListener.Cancelled += ContactusEventListener_Cancelled;
            // Both handlers are subscribed before CreateContactusListener, so an event raised as
            // soon as the listener starts already has a subscriber.
            contactusEventListener.CreateContactusListener();
        }

        /// <summary>
        /// Unlike the other handlers, this one is not reported to Crashes; a null Error gives an
        /// empty detail in the message.
        /// </summary>
        private void ContactusEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is ContactusEventListener)
            {
                ContactusEventListener EventListener = sender as ContactusEventListener;
                ShowError("Error", string.Format(ERROR_TEMPLATE, EventListener.Error?.Message));
            }

        }

        private void ContactusEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                // Clearing first means an empty snapshot, a null value or an unexpected sender
                // leaves the list empty, and the adapter is still notified, so the ListView
                // empties too.
                contactusList.Clear();
                if (sender != null && sender is ContactusEventListener)
                {
                    var EventListener = sender as ContactusEventListener;
                    if (EventListener.Snapshot.Value != null && EventListener.Snapshot.HasChildren)
                    {
                        var map = EventListener.Snapshot.Children.ToEnumerable();
                        foreach (DataSnapshot dataValues in map)
                        {
                            var contactusModel = new ContactusModel();
                            // Each child's key becomes UID; any of fullname, email, phone or
                            // profileUrl missing from a child is left at ContactusModel's default,
                            // e.g. a child with only "email" gets no Name, PhoneNumber or Image.
                            contactusModel.UID = Convert.ToString(dataValues.Key);
                            if (dataValues.HasChild("fullname") && dataValues.Child("fullname") != null)
                            {
                                contactusModel.Name = Convert.ToString(dataValues.Child("fullname").Value);
                            }
                            if (dataValues.HasChild("email") && dataValues.Child("email") != null)
                            {
                                contactusModel.Email = Convert.ToString(dataValues.Child("email").Value);
                            }
                            if (dataValues.HasChild("phone") && dataValues.Child("phone") != null)
                            {
                                contactusModel.PhoneNumber = Convert.ToString(dataValues.Child("phone").Value);
                            }
                            if (dataValues.HasChild("profileUrl") && dataValues.Child("profileUrl") != null)
                            {
                                contactusModel.Image = Convert.ToString(dataValues.Child("profileUrl").Value);
                            }
                            contactusList.Add(contactusModel);

                        }
                    }
                }
                // Notified once after all children are added, so the ListView redraws once per
                // data change rather than once per contact.
                contactusViewAdapter.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ContactusEventListener_DataChange";
                }
                Crashes.TrackError(ex, errorProperties);

            }

        }

        /// <summary>
        /// Builds a new dialog on every call; its own failures are only reported, not shown, so a
        /// broken dialog does not call ShowError again. The OK button disposes the builder.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string okText = Resources.GetString(Resource.String.ok_button);
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(okText, (senderAlert, args) =>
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

        private void ContactusBackBtn_Click(object sender, EventArgs e)
        {
            StartSettingsActivity();
        }

        /// <summary>
        /// Removing the database listener and unhooking both handlers first stops events reaching
        /// this instance after it finishes; Finish after StartActivity takes it off the back stack.
        /// </summary>
        void StartSettingsActivity()
        {
            try
            {
                if (contactusEventListener != null)
                {
                    contactusEventListener.RemoveEventListener();
                    contactusEventListener.DataChange -= ContactusEventListener_DataChange;
                    contactusEventListener.Cancelled -= ContactusEventListener_Cancelled;
                }
                if (contactusBackBtn != null)
                {
                    contactusBackBtn.Click -= ContactusBackBtn_Click;
                }
                StartActivity(typeof(ExpressSettingsActivity));
                Finish();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "StartSettingsActivity";
                }
                Crashes.TrackError(ex, errorProperties);

            }
        }

        /// <summary>
        /// async void means the caller cannot observe exceptions, which is why SendEmail catches
        /// its own; the connectivity check returns early before any request is built.
        /// </summary>
        async void BtnContactusSendFeedBack_Click(object sender, EventArgs e)
        {
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.error_dialog_title), Resources.GetString(Resource.String.error_connection_problem));
                return;
            }
            await SendEmail();
        }

        private void BtnContactusContactusViaWhatsup_Click(object sender, EventArgs e)
        {
            try
            {
                // The same package name drives both the install check and the intent's SetPackage
                // call.
                string packageName = "com.whatsapp";
                var appinstalled = whatsappInstalledOrNot(packageName);
                if (appinstalled)
                {
                    shareVia(packageName);
                }
                else
                {
                    ShowError(errorTitle, Resources.GetString(Resource.String.error_whatsapp_not_installed));
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);

            }
        }
        /// <summary>
        /// Formats the greeting with the user's full name into {0}, URL-encodes it as UTF-8 into
        /// the text query of the send URL, and restricts the ACTION_VIEW intent to the given
        /// package; the same text is also attached as ExtraText.
        /// </summary>
        void shareVia(string packageName)
        {
            string msg = string.Empty;
            try
            {
                string messageBody = Resources.GetString(Resource.String.err_galvitix_hello_message);
                msg = string.Format(messageBody, AppDataHelper.GetFullname());
                string url = string.Format("https://api.whatsapp.com/send?phone={0}&text={1}", "15550100000", URLEncoder.Encode(msg, "UTF-8"));
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                intent.SetPackage(packageName);
                intent.PutExtra(Intent.ExtraText, msg);
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);

            }
        }
        /// <summary>
        /// GetLaunchIntentForPackage returns null when the package has no launch intent, which
        /// yields false, as does NameNotFoundException.
        /// </summary>
        bool whatsappInstalledOrNot(string packageName)
        {
            Intent launchIntent = null;
            bool installed = false;
            try
            {
                launchIntent = PackageManager.GetLaunchIntentForPackage(packageName);
                if (launchIntent != null)
                    installed = true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                installed = false;
            }
            return installed;
        }
        /// <summary>
        /// Builds one request with a single personalization holding a single recipient, a subject
        /// "Customer Service - &lt;full name&gt;", and one text/plain body whose first line names
        /// the user's email, e.g. text "Hi" becomes "From: &lt;email&gt;\nHi".
        /// </summary>
        async Task<bool> SendEmail()
        {
            string toName = "Customer Service";
            string feedBackContent = string.Empty;
            bool processResult = false;
            try
            {

                string dialogTitle = this.Resources.GetString(Resource.String.info_message_title);
                string dialogMsg = this.Resources.GetString(Resource.String.info_contactus_feedback_sendok);
                string fromEmail = AppDataHelper.GetEmail();
                APIClient apiclient;

                SendGridEmailAddressModel from = new SendGridEmailAddressModel("support@mailbox.example");
                SendGridEmailAddressModel to = new SendGridEmailAddressModel("support@mailbox.example");

                SendGridToEmailModel toEmail = new SendGridToEmailModel();
                toEmail.To.Add(to);

                SendGridEmailModel emailRequest = new SendGridEmailModel();
                emailRequest.Personalizations = new List<SendGridToEmailModel>();
                emailRequest.Personalizations.Add(toEmail);

                emailRequest.From = from;
                emailRequest.Subject = toName + " - " + AppDataHelper.GetFullname();
                // The feedback is read as typed; an empty box is still sent.
                feedBackContent = txtContactusfeedback.Text;


                SendGridEmailBodyModel emailBody = new SendGridEmailBodyModel
                {
                    Type = "text/plain",
                    Value = "From: " + fromEmail + "\n" + feedBackContent,
                };
                emailRequest.Content = new List<SendGridEmailBodyModel>();
                emailRequest.Content.Add(emailBody);

                apiclient = new APIClient();

                // The progress dialog covers only the await on the request.
                ShowProgressDialogue();
                processResult = await apiclient.SendEmail(emailRequest);
                CloseProgressDialogue();

                // On success the box is cleared and the info dialog reuses ShowError; on failure
                // the text is kept so the user can retry, and apiclient.ErrorMessage is shown.
                if (processResult)
                {
                    ShowError(dialogTitle, dialogMsg);
                    txtContactusfeedback.Text = string.Empty;
                }
                else
                {
                    ShowError(errorTitle, apiclient.ErrorMessage);

                }

            }
            catch (Exception ex)
            {
                // Closes the progress dialog because an exception between Show and Close would
                // otherwise leave the non-cancelable dialog on screen, then shows the failure.
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
            // false on failure or exception; the click handler ignores the result.
            return processResult;
        }
        /// <summary>
        /// Not cancelable, so the user cannot dismiss it while the request runs; the shown dialog
        /// is kept for CloseProgressDialogue to dismiss.
        /// </summary>
        private void ShowProgressDialogue()
        {
            alert = new AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.progress_bar_layout);
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }
        /// <summary>
        /// Clearing both fields means a second call does nothing until ShowProgressDialogue runs
        /// again.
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
#pragma warning restore CS0618
