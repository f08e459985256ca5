/*
 * Shows the drivers linked to the signed-in driver through the referral code, and lets the driver
 * share that code. OnCreate inflates the layout and hands off to ConnectUIControl. That method
 * fills the code label, wires the share and back buttons, binds an adapter to an empty list, reads
 * the Firebase user and starts a DriverCodeCheckEventListener keyed by that user's Uid. Each
 * DataChange callback rebuilds the shared networkDriverList in place from the snapshot children
 * and tells the adapter to redraw. Sharing goes through shareVia, either to any text handler or
 * only to WhatsApp after a launch-intent check. Failures are shown in a dialog through ShowError
 * and reported to App Center Crashes with errorProperties as context.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Widget;
using AndroidX.AppCompat.App;
using Android.Views;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using Firebase.Auth;
using Firebase.Database;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Crashes.Ingestion.Models;
using Firebase.Storage;
using Java.IO;
using Exception = System.Exception;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using ExpressDriver.Helpers;
using Firebase.Messaging;
using Android.Runtime;
using Java.Lang;
using Android.Net;
using static Android.Provider.Settings;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;
using static Android.Graphics.ImageDecoder;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using ExpressDriver.Adapter;
using static Android.Content.ClipData;
using static Xamarin.Essentials.Permissions;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressDriverNetworkListActivity : AppCompatActivity
    {
        /// <summary>
        /// Format string for unexpected-error dialogs; {0} receives the exception message, or
        /// nothing when a listener's Error is null.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";

        string errorTitle;
        /// <summary>
        /// Shared with networkDriverAdapter, which is built on this same list instance, so
        /// DataChange must clear and refill it rather than assign a new list, or the adapter would
        /// keep showing the old one.
        /// </summary>
        List<DriverModel> networkDriverList;
        /// <summary>
        /// Context sent with each Crashes.TrackError report. Entries are added only when their key
        /// is absent, so Add never throws on a duplicate key, and a value, once set, is not
        /// replaced.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        ImageView tripHistoryBackBtn;
        TextView txtNetworkDriverReferCodeValue;
        TextView txtNetworkDriverMoreSharingOption;
        ListView tripHistoryTripList;
        /// <summary>
        /// Kept in a field for the activity's lifetime so its DataChange and Cancelled events keep
        /// reaching this activity.
        /// </summary>
        DriverCodeCheckEventListener driverCodeCheckEventListener;
        ExpressNetworkDriverAdapter networkDriverAdapter;
        Button btnNetworkDriverReferCodeShareWithWhatsup;





        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;
        FirebaseUser currentUser;
        /// <summary>
        /// Uid of currentUser; stays null when nobody is signed in, which makes
        /// InitDriverCodeCheckEventListener skip the query.
        /// </summary>
        string CurrentUserId;

        /// <summary>
        /// Any exception from layout inflation or control setup lands in the catch below, so the
        /// activity stays open with an error dialog instead of crashing.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);


                // Create your application here
                SetContentView(Resource.Layout.ExpressDriverNetworkListActivity_Layout);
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
        /// <summary>
        /// Order matters: the list and adapter are created before the Firebase listener is started,
        /// because DataChange writes into networkDriverList and notifies networkDriverAdapter.
        /// </summary>
        private void ConnectUIControl()
        {
            try
            {
                // Loaded first so that later ShowError calls from this method and from the event
                // handlers have a title.
                errorTitle = Resources.GetString(Resource.String.dialog_error_title);
                if (errorProperties != null && !errorProperties.ContainsKey("className"))
                {
                    errorProperties.Add("className", "ExpressDriverNetworkListActivity");
                }

                networkDriverList = new List<DriverModel>();

                txtNetworkDriverReferCodeValue = FindViewById<TextView>(Resource.Id.txtNetworkDriverReferCodeValue);

                // Shows the same code that shareVia appends to the shared text.
                txtNetworkDriverReferCodeValue.Text = AppDataHelper.GetDriverCode();

                txtNetworkDriverMoreSharingOption = FindViewById<TextView>(Resource.Id.txtNetworkDriverMoreSharingOption);
                txtNetworkDriverMoreSharingOption.Click += TxtNetworkDriverMoreSharingOption_Click;

                btnNetworkDriverReferCodeShareWithWhatsup = FindViewById<Button>(Resource.Id.btnNetworkDriverReferCodeShareWithWhatsup);
                btnNetworkDriverReferCodeShareWithWhatsup.Click += BtnNetworkDriverReferCodeShareWithWhatsup_Click;



                tripHistoryBackBtn = FindViewById<ImageView>(Resource.Id.tripHistoryBackBtn);
                tripHistoryBackBtn.Click += TripHistoryBackBtn_Click;

                // The adapter starts with an empty list; rows appear only after the first
                // DataChange.
                networkDriverAdapter = new ExpressNetworkDriverAdapter(this, networkDriverList);
                tripHistoryTripList = FindViewById<ListView>(Resource.Id.tripHistoryTripList);
                tripHistoryTripList.Adapter = networkDriverAdapter;

                // Must run before InitDriverCodeCheckEventListener, which needs currentUser and
                // CurrentUserId and skips the query when either is missing.
                InitializeFirebase();
                InitDriverCodeCheckEventListener();

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "ConnectUIControl");
                }
                Crashes.TrackError(ex, errorProperties);
            }




        }

        private void TxtNetworkDriverMoreSharingOption_Click(object sender, EventArgs e)
        {
            // Passing no package and no title leaves the share open to every app that accepts
            // text/plain, under the default chooser title.
            shareVia(null, null);
        }
        /// <summary>
        /// Builds an ACTION_SEND text intent whose text is the share template, a " : " separator
        /// and the driver code. A non-empty packageName limits the intent to that one app, and a
        /// non-empty title replaces the default chooser title. Both paths wrap the intent in a
        /// chooser.
        /// </summary>
        private void shareVia(string packageName = null, string title = null)
        {
            string TEMPLATE_TO_SHARE = string.Empty;
            Intent share = null;
            try
            {
                TEMPLATE_TO_SHARE = Resources.GetString(Resource.String.com_network_driver_refercode_template_to_share) + " : " + AppDataHelper.GetDriverCode();
                share = new Intent(Intent.ActionSend);
                share.SetType("text/plain");
                share.PutExtra(Intent.ExtraText, TEMPLATE_TO_SHARE);
                if (!string.IsNullOrEmpty(packageName))
                {
                    // With the package set, the chooser offers only that app's matching
                    // activities.
                    share.SetPackage(packageName);
                }
                if (!string.IsNullOrEmpty(title))
                {
                    StartActivity(Intent.CreateChooser(share, title));
                }
                else
                {
                    StartActivity(Intent.CreateChooser(share, Resources.GetString(Resource.String.com_refercode_share_with_dialog_title)));
                }

            }
            catch (Exception ex)
            {
                // An exception from building or starting the chooser is shown to the user and
                // reported without context properties.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }

        }
        /// <summary>
        /// Returns true only when the package manager has a launch intent for packageName; a null
        /// intent or a NameNotFoundException both give false.
        /// </summary>
        private bool whatsappInstalledOrNot(string packageName)
        {
            Intent whatsAppIntent = null;
            bool isWhatsAppInstalled = false;

            try
            {
                whatsAppIntent = PackageManager.GetLaunchIntentForPackage(packageName);

                if (whatsAppIntent != null)
                {
                    isWhatsAppInstalled = true;
                }
            }
            catch (PackageManager.NameNotFoundException)
            {
                isWhatsAppInstalled = false;
            }
            return isWhatsAppInstalled;
        }

        /// <summary>
        /// Checks for WhatsApp before sharing, so the user gets a readable message instead of a
        /// chooser limited to an app that isn't there.
        /// </summary>
        private void BtnNetworkDriverReferCodeShareWithWhatsup_Click(object sender, EventArgs e)
        {

            try
            {
                // The same package id goes to the install check and to shareVia, so both refer to
                // one app.
                string packageName = "com.whatsapp";

                bool whatappinstlledornot = whatsappInstalledOrNot(packageName);

                if (whatappinstlledornot)
                {
                    shareVia(packageName, Resources.GetString(Resource.String.com_network_driver_refercode_share_Via_whatappp_title));
                }
                else
                {
                    // Reuses the error dialog to tell the user that WhatsApp must be installed.
                    ShowError(errorTitle, Resources.GetString(Resource.String.com_network_driver_refercode_share_Via_whatappinstall_title));
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }

        }
        /// <summary>
        /// Starts the Firebase query only when the device is online and a signed-in user with a Uid
        /// exists; otherwise it returns with no listener, and the list stays empty.
        /// </summary>
        private void InitDriverCodeCheckEventListener()
        {
            // Offline: show the connectivity message and stop, so no listener is attached.
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.dialog_error_title), Resources.GetString(Resource.String.error_internet_disabled));
                return;
            }

            if (currentUser != null && !string.IsNullOrEmpty(CurrentUserId))
            {
                driverCodeCheckEventListener = new DriverCodeCheckEventListener();
                driverCodeCheckEventListener.DataChange += DriverCodeCheckEventListener_DataChange;
                driverCodeCheckEventListener.Cancelled += DriverCodeCheckEventListener_Cancelled;
                // Hands the user's Uid to the listener, which raises DataChange with the result
                // snapshot or Cancelled on failure.
                driverCodeCheckEventListener.CreateAssociatedDriverList(CurrentUserId);
            }

        }
        /// <summary>
        /// Fills firebaseDatabase, firebaseAuth, currentUser and CurrentUserId. If it fails, those
        /// fields can stay null, which later makes InitDriverCodeCheckEventListener skip the query.
        /// </summary>
        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                currentUser = firebaseAuth.CurrentUser;

                if (currentUser != null)
                {
                    CurrentUserId = currentUser.Uid;
                }

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Shows a one-button dialog with the given title and message. Exceptions while building or
        /// showing it are only reported to Crashes, never rethrown, so calling it from catch blocks
        /// can't raise a second error.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string dialog_canceled = Resources.GetString(Resource.String.dialog_canceled);
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                // The negative button only disposes the builder; the dialog closes itself when the
                // button is tapped.
                alert.SetNegativeButton(dialog_canceled, (senderAlert, args) =>
                {
                    alert.Dispose();

                    return;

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
        /// Shows the listener's error message in the dialog; when Error is null the detail part of
        /// the message is empty.
        /// </summary>
        private void DriverCodeCheckEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverCodeCheckEventListener)
            {
                DriverCodeCheckEventListener eventListener = sender as DriverCodeCheckEventListener;

                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, eventListener.Error?.Message));

            }
        }

        /// <summary>
        /// Rebuilds networkDriverList from scratch on every callback: it is cleared first, then one
        /// DriverModel is added per child of the snapshot. A null or childless snapshot leaves the
        /// list empty, and the adapter is still notified, so the view shows no rows.
        /// </summary>
        private void DriverCodeCheckEventListener_DataChange(object sender, EventArgs e)
        {

            DriverModel networkDriver = null;
            try
            {
                // Clearing before the sender check means a callback from any other sender also
                // empties the list.
                networkDriverList.Clear();
                if (sender != null && sender is DriverCodeCheckEventListener)
                {
                    DriverCodeCheckEventListener eventListener = sender as DriverCodeCheckEventListener;
                    // A null value or no children means no linked drivers.
                    if (eventListener.Snapshot.Value != null && eventListener.Snapshot.HasChildren)
                    {
                        IEnumerable<DataSnapshot> dataSnapshotList = eventListener.Snapshot.Children.ToEnumerable<DataSnapshot>();
                        foreach (DataSnapshot snapshot in dataSnapshotList)
                        {
                            // Each child snapshot becomes one row; no filtering is applied here.
                            networkDriver = new DriverModel(snapshot);
                            networkDriverList.Add(networkDriver);

                        }

                    }
                }
                // Must follow the list changes so the ListView redraws from the new contents.
                networkDriverAdapter.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "DriverCodeCheckEventListener_DataChange");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }


        private void TripHistoryBackBtn_Click(object sender, EventArgs e)
        {
            StartMainActivity();

        }
        /// <summary>
        /// Opens MainActivity and finishes this activity, removing it from the back stack.
        /// </summary>
        private void StartMainActivity()
        {
            StartActivity(typeof(MainActivity));
            Finish();
        }
    }
}
