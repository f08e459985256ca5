/*
 * Shows the signed-in driver's notifications in a list fed by a DriverDetailEventListener.
 * OnCreate sets the layout, then ConnectUIControl binds an adapter to the shared notificationList
 * and starts the listener. The listener is started only when there is a network connection and a
 * current user with a non-empty Uid. Each DataChange rebuilds the list from the snapshot's
 * children and tells the adapter to redraw, while Cancelled shows the listener's error. The back
 * button detaches the listener and its handlers before opening MainActivity and finishing; errors
 * are shown in a dialog and reported to App Center Crashes without extra properties.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Android.Widget;
using ExpressDriver.Adapter;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Text;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", MainLauncher = false, Theme = "@style/ExpressTheme", Icon = "@mipmap/ic_launcher", NoHistory = false)]
    public class ExpressNotificationActivity : AppCompatActivity
    {
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        private string errorTitle;
        private ImageView contactusBackBtn;
        private DriverDetailEventListener notificationEventListener;
        /// <summary>
        /// The adapter holds this same list instance, so the list is cleared and refilled in place.
        /// Assigning a new list would leave the adapter showing the old one.
        /// </summary>
        private List<NotificationModel> notificationList;
        private ExpressNotificationViewAdapter notificationViewAdapter;
        private ListView contactusContactList;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.ExpressNotificationView);
                ConnectUIControl();
            }
            catch (Exception ex)
            {
                // errorTitle is only set inside ConnectUIControl, so a failure before that point
                // shows this dialog with a null title.
                ShowError(errorTitle, String.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, null);
            }
        }

        private void ConnectUIControl()
        {
            try
            {
                // Created before the adapter, because the adapter is constructed with a reference
                // to it.
                notificationList = new List<NotificationModel>();
                errorTitle = Resources.GetString(Resource.String.error_title_internal);
                contactusBackBtn = FindViewById<ImageView>(Resource.Id.contactusBackBtn);
                contactusBackBtn.Click += ContactusBackBtn_Click;
                notificationViewAdapter = new ExpressNotificationViewAdapter(this, notificationList);
                contactusContactList = FindViewById<ListView>(Resource.Id.contactusContactList);
                contactusContactList.Adapter = notificationViewAdapter;
                // Started last, after the adapter is attached, so the first DataChange already has
                // an adapter to notify.
                InitNotificationEventListener();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, String.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, null);
            }
        }

        private void InitNotificationEventListener()
        {
            var isNetworkEnable = UtilityHelper.CheckInternetConnection(ApplicationContext);

            if (!isNetworkEnable)
            {
                ShowError(this.Resources.GetString(Resource.String.error_title_internal)
                    , this.Resources.GetString(Resource.String.network_connection));
            }
            else
            {
                var firebaseUser = AppDataHelper.GetCurrentUser();
                // With no user or an empty Uid nothing is requested, and the list stays empty
                // without any message.
                if (firebaseUser != null && !string.IsNullOrEmpty(firebaseUser.Uid))
                {
                    notificationEventListener = new DriverDetailEventListener();
                    notificationEventListener.DataChange += NotificationEventListener_DataChange;
                    notificationEventListener.Cancelled += NotificationEventListener_Cancelled;
                    notificationEventListener.GetNotification(firebaseUser.Uid);
                }
            }
        }

        private void NotificationEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverDetailEventListener)
            {
                DriverDetailEventListener eventListener = sender as DriverDetailEventListener;
                // When Error is null, the template is filled with an empty detail.
                ShowError("Error", String.Format(ERROR_TEMPLATE, eventListener.Error?.Message));
            }
        }

        private void NotificationEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                // Clearing first makes every change replace the contents instead of appending. A
                // null or childless snapshot leaves an empty list, and the adapter is still
                // notified so the view empties too.
                notificationList.Clear();
                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener eventListener = sender as DriverDetailEventListener;
                    if (eventListener.Snapshot.Value != null && eventListener.Snapshot.HasChildren)
                    {
                        // Each child becomes one NotificationModel, added in the order the
                        // snapshot returns them.
                        var snapshotIterator = eventListener.Snapshot.Children.ToEnumerable();
                        foreach (var snapshot in snapshotIterator)
                        {
                            NotificationModel notification = new NotificationModel(snapshot);
                            notificationList.Add(notification);
                        }
                    }
                }
                notificationViewAdapter.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, String.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, null);
            }
        }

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
            catch (Exception ex)
            {

                Crashes.TrackError(ex, null);
            }
        }

        private void ContactusBackBtn_Click(object sender, EventArgs e)
        {
            StartMainActivity();
        }

        /// <summary>
        /// Removes the listener and unsubscribes both handlers before finishing, so no later
        /// DataChange or Cancelled reaches this activity after it closes.
        /// </summary>
        private void StartMainActivity()
        {
            try
            {
                if (notificationEventListener != null)
                {
                    notificationEventListener.RemoveEventListener();
                    notificationEventListener.DataChange -= NotificationEventListener_DataChange;
                    notificationEventListener.Cancelled -= NotificationEventListener_Cancelled;
                }
                if (contactusBackBtn != null)
                {
                    contactusBackBtn.Click -= ContactusBackBtn_Click;
                }
                StartActivity(typeof(MainActivity));
                this.Finish();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, String.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, null);
            }
        }
    }
}
