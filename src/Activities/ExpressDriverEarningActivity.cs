/*
 * Shows the signed-in driver's earnings screen. OnCreate loads the layout, ConnectUIControl binds
 * the views, InitializeFirebase reads the current Firebase user, and InitTripEventListener
 * subscribes a TripDetailEventListener to every trip for that driver id. Each DataChange rebuilds
 * tripDetailsList from the snapshot, then SetUIFromModel recomputes today's and all-time totals
 * and writes them into the text views. InitializeFirebase must set currentUser and CurrentUserId
 * before InitTripEventListener runs, or no subscription is made. Failures are shown in a dialog
 * through ShowError and sent to App Center Crashes with errorProperties, which carries ClassName
 * and MethodName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Firebase.Auth;
using Firebase.Database;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressDriverEarningActivity : AppCompatActivity
    {
        /// <summary>
        /// The {0} placeholder receives the exception's Message, so the user sees the raw error
        /// text after the fixed sentence.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// One dictionary is shared by every catch block. ClassName is added once in OnCreate, and
        /// MethodName is overwritten on each failure, so it names the method of the most recent
        /// failure.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        /// <summary>
        /// Set in OnCreate from a string resource. A failure before that assignment reaches
        /// ShowError with a null title.
        /// </summary>
        private string errorTitle;

        private ImageView driverEarningBackBtn;

        #region TodayEarning
        private TextView txtDriverEarningTodayEarningAmount;
        private TextView txtDriverEarningTodayRatingValue;
        private TextView txtDriverEarningTodayCompletedTripCount;
        private TextView txtDriverEarningTodayCanceledTripCount;
        #endregion TodayEarning

        #region TotalEarning
        private TextView txtDriverEarningTotalEarningAmount;
        private TextView txtDriverEarningTotalRatingValue;
        private TextView txtDriverEarningTotalCompletedTripCount;
        private TextView txtDriverEarningTotalCanceledTripCount;
        private TextView txtDriverEarningAmountDueAmount;
        #endregion TotalEarning

        /// <summary>
        /// Used together with alertDialog by the progress dialog methods. CloseProgressDialogue
        /// treats a non-null alert as a sign that alertDialog is also set.
        /// </summary>
        private AndroidX.AppCompat.App.AlertDialog.Builder alert;
        private AndroidX.AppCompat.App.AlertDialog alertDialog;
        /// <summary>
        /// Created only when a user is signed in and the network is reachable; it raises DataChange
        /// and Cancelled for the trip query.
        /// </summary>
        private TripDetailEventListener tripDetailEventListener;

        private FirebaseAuth firebaseAuth;
        private FirebaseDatabase firebaseDatabase;
        private FirebaseUser currentUser;

        /// <summary>
        /// Holds the Firebase Uid of the current user. It stays null when nobody is signed in,
        /// which blocks the trip subscription.
        /// </summary>
        private string CurrentUserId;

        /// <summary>
        /// Created in OnCreate, then cleared and refilled on every DataChange; SetUIFromModel reads
        /// it as the only source of figures.
        /// </summary>
        private List<TripDetailModel> tripDetailsList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // TryAdd leaves an existing ClassName entry unchanged if OnCreate runs again on
                // the same instance.
                errorProperties?.TryAdd("ClassName", "ExpressDriverEarningActivity");

                errorTitle = Resources.GetString(Resource.String.um_error);

                // The list has to exist before any listener callback calls Clear on it.
                tripDetailsList = new List<TripDetailModel>();

                SetContentView(Resource.Layout.activity_express_driver_earning);

                // Runs after SetContentView, because FindViewById only finds views once the layout
                // is inflated.
                ConnectUIControl();
            }
            catch (Exception e)
            {
                // The user sees the dialog first, then the error is tagged with this method's name
                // and reported.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                // Each failure sets MethodName to the method it happened in.
                if (errorProperties != null) errorProperties["MethodName"] = nameof(OnCreate);
                Crashes.TrackError(e, errorProperties);
            }
        }

        private void ConnectUIControl()
        {
            try
            {
                driverEarningBackBtn = FindViewById<ImageView>(Resource.Id.driverEarningBackBtn);
                // The handler opens MainActivity and finishes this screen.
                driverEarningBackBtn.Click += DriverEarningBackBtn_Click;

                #region TodayEarning
                txtDriverEarningTodayEarningAmount = FindViewById<TextView>(Resource.Id.txtDriverEarningTodayEarningAmount);
                txtDriverEarningTodayRatingValue = FindViewById<TextView>(Resource.Id.txtDriverEarningTodayRatingValue);
                txtDriverEarningTodayCompletedTripCount = FindViewById<TextView>(Resource.Id.txtDriverEarningTodayCompletedTripCount);
                txtDriverEarningTodayCanceledTripCount = FindViewById<TextView>(Resource.Id.txtDriverEarningTodayCanceledTripCount);
                #endregion TodayEarning

                #region TotalEarning
                txtDriverEarningTotalEarningAmount = FindViewById<TextView>(Resource.Id.txtDriverEarningTotalEarningAmount);
                txtDriverEarningTotalRatingValue = FindViewById<TextView>(Resource.Id.txtDriverEarningTotalRatingValue);
                txtDriverEarningTotalCompletedTripCount = FindViewById<TextView>(Resource.Id.txtDriverEarningTotalCompletedTripCount);
                txtDriverEarningTotalCanceledTripCount = FindViewById<TextView>(Resource.Id.txtDriverEarningTotalCanceledTripCount);
                txtDriverEarningAmountDueAmount = FindViewById<TextView>(Resource.Id.txtDriverEarningAmountDueAmount);
                #endregion TotalEarning

                // Firebase must be read before the listener is created, because
                // InitTripEventListener checks currentUser and CurrentUserId.
                InitializeFirebase();

                InitTripEventListener();
            }
            catch (Exception e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                if (errorProperties != null) errorProperties["MethodName"] = nameof(ConnectUIControl);
                Crashes.TrackError(e, errorProperties);
            }
        }

        private void InitTripEventListener()
        {

            // Without a connection the user gets the no-network dialog and nothing subscribes, so
            // the views keep the layout's own text.
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.um_error),
                Resources.GetString(Resource.String.um_nonetwork));
                return;
            }

            // With no signed-in user the method returns silently and no figures are ever loaded.
            if (currentUser != null && !string.IsNullOrEmpty(CurrentUserId))
            {
                tripDetailEventListener = new TripDetailEventListener();
                tripDetailEventListener.DataChange += TripDetailEventListener_DataChange;
                tripDetailEventListener.Cancelled += TripDetailEventListener_Cancelled;
                // Results arrive later through the DataChange and Cancelled events wired just
                // above, not as a return value.
                tripDetailEventListener.CreateQueryAllTripByDriverId(CurrentUserId);

            }
        }

        /// <summary>
        /// Shows the listener's Error message in the standard template. A null Error formats as an
        /// empty detail. Unlike the other failure paths, nothing is sent to Crashes here.
        /// </summary>
        private void TripDetailEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is TripDetailEventListener)
            {
                TripDetailEventListener tripDetailEventListener = sender as TripDetailEventListener;
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, tripDetailEventListener.Error?.Message));
            }
        }

        private void TripDetailEventListener_DataChange(object sender, EventArgs e)
        {
            TripDetailModel tripDetailModel = null;
            try
            {
                // Clearing first makes each snapshot replace the previous trips instead of adding
                // to them. If the sender is not a TripDetailEventListener, the list stays empty
                // and the screen shows zeros.
                tripDetailsList.Clear();

                if (sender != null && sender is TripDetailEventListener)
                {
                    TripDetailEventListener tripDetailEventListener = sender as TripDetailEventListener;

                    // A null value or a snapshot with no children leaves the list empty, and
                    // SetUIFromModel then fills every view with zero.
                    if (tripDetailEventListener.Snapshot.Value != null && tripDetailEventListener.Snapshot.HasChildren)
                    {
                        var snapShotList = tripDetailEventListener.Snapshot.Children.ToEnumerable<DataSnapshot>();

                        foreach (var snap in snapShotList)
                        {
                            // Only children with a non-empty status and a non-empty rider_id
                            // become models. Any other child is skipped without an error.
                            if (snap.HasChild("status") && !string.IsNullOrEmpty(Convert.ToString(snap.Child("status").Value))
                                && snap.HasChild("rider_id") && !string.IsNullOrEmpty(Convert.ToString(snap.Child("rider_id").Value)))
                            {
                                tripDetailModel = new TripDetailModel(snap);
                                tripDetailsList.Add(tripDetailModel);
                            }
                        }
                    }
                }
                // Called even when no trips passed the filter, so the views are always refreshed
                // after a change.
                SetUIFromModel();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null) errorProperties["MethodName"] = nameof(TripDetailEventListener_DataChange);
                Crashes.TrackError(ex, errorProperties);
            }
        }

        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                // CurrentUser is null when nobody is signed in; CurrentUserId is then left unset.
                currentUser = firebaseAuth.CurrentUser;
                if (currentUser != null)
                {
                    CurrentUserId = currentUser.Uid;
                }
            }
            catch (Exception e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                if (errorProperties != null) errorProperties["MethodName"] = nameof(InitializeFirebase);
                Crashes.TrackError(e, errorProperties);
            }
        }

        /// <summary>
        /// Fills three groups of views from tripDetailsList: today's figures, all-time figures and
        /// the amount due. Each group falls back to zero text when its subset is empty, and the
        /// shared accumulators are reset between groups so one group's sums don't leak into the
        /// next.
        /// </summary>
        private void SetUIFromModel()
        {
            decimal zerocount = decimal.Zero;

            // The today window is built from the UTC date, running from 00:00:00 to 23:59:59 of
            // that date, and is compared directly with each trip's CreatedOn.
            DateTime utcNow = DateTime.UtcNow;
            DateTime startDateTime = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, 0, 0, 0);
            DateTime endDateTime = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, 23, 59, 59);

            // These accumulators are reused by the today and total sections and reset in between.
            double tripFare = 0;
            float avgRating = 0;
            float driverRating = 0;
            int driverRatingCount = 0;

            try
            {
                if (tripDetailsList != null && tripDetailsList.Count > 0)
                {
                    // Keeps only trips whose CreatedOn falls inside today's window; every today
                    // figure below is computed from this subset.
                    var todayTripList = tripDetailsList.Where(model => model.CreatedOn >= startDateTime && model.CreatedOn <= endDateTime).ToList();

                    if (todayTripList != null && todayTripList.Count > 0)
                    {
                        // Status is matched case-insensitively, so "Ended" and "ENDED" both count
                        // as completed trips.
                        var todayEndedTripList = todayTripList.Where(model => string.Compare(model.Status, "ended", true) == 0).ToList();

                        if (todayEndedTripList != null && todayEndedTripList.Count > 0)
                        {
                            // Only ended trips add to earnings. For example, ended fares of 12.5
                            // and 7 give 19.5.
                            tripFare = todayEndedTripList.Sum(cm => cm.TripFare);
                            // The "0.##" format keeps up to two decimals and drops trailing zeros:
                            // 19.456 shows as 19.46, and 20.0 shows as 20.
                            txtDriverEarningTodayEarningAmount.Text = tripFare.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today) + "\n" + Resources.GetString(Resource.String.text_earningmsg);
                            txtDriverEarningTodayCompletedTripCount.Text = todayEndedTripList.Count.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totaltrip);
                        }
                        else
                        {
                            txtDriverEarningTodayEarningAmount.Text = zerocount.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today) + "\n" + Resources.GetString(Resource.String.text_earningmsg);
                            txtDriverEarningTodayCompletedTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totaltrip);
                        }

                        // The reset keeps today's fare sum out of the later sections.
                        tripFare = 0;
                        avgRating = 0;
                        driverRating = 0;
                        driverRatingCount = 0;

                        // Cancelled trips are counted with the same case-insensitive match; they
                        // add nothing to earnings.
                        var todayCancelledTripList = todayTripList.Where(model => string.Compare(model.Status, "cancelled", true) == 0).ToList();

                        if (todayCancelledTripList != null && todayCancelledTripList.Count > 0)
                        {
                            txtDriverEarningTodayCanceledTripCount.Text = todayCancelledTripList.Count.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totalcancelled);
                        }
                        else
                        {
                            txtDriverEarningTodayCanceledTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totalcancelled);
                        }

                        // The rating is averaged over individual ratings. For example, one trip
                        // rated 4 and 5 plus another rated 3 gives (9 + 3) / 3 = 4.
                        foreach (var tripItem in todayTripList)
                        {
                            if (tripItem.DriverRateList != null && tripItem.DriverRateList.Count > 0)
                            {
                                // Ratings are summed over all of today's trips, whatever their
                                // status, because this loop runs on todayTripList rather than on
                                // the ended subset.
                                driverRating += tripItem.DriverRateList.Sum(rateModel => rateModel.RatingValue);
                                driverRatingCount += tripItem.DriverRateList.Count;
                            }
                        }
                        // The guard avoids dividing by zero; with no ratings the average stays at
                        // 0.
                        if (driverRating > 0 && driverRatingCount > 0)
                        {
                            avgRating = (driverRating / driverRatingCount);
                        }
                        // The "0" format rounds to a whole number, so an average of 4.33 shows as
                        // 4.
                        txtDriverEarningTodayRatingValue.Text = avgRating.ToString("0") + "\n" + Resources.GetString(Resource.String.text_eratingmsg);
                    }
                    else
                    {
                        // Reached when trips exist but none were created today; all four today
                        // views show zero.
                        txtDriverEarningTodayEarningAmount.Text = zerocount.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today) + "\n" + Resources.GetString(Resource.String.text_earningmsg);
                        txtDriverEarningTodayCanceledTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totalcancelled);
                        txtDriverEarningTodayCompletedTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totaltrip);
                        txtDriverEarningTodayRatingValue.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_eratingmsg);
                    }

                    // This is the same list, not a copy. The total figures use every trip with no
                    // date filter.
                    var totalTripList = tripDetailsList;

                    if (totalTripList != null && totalTripList.Count > 0)
                    {
                        // Ended trips of any date give the all-time earnings and the completed
                        // count.
                        var totalEndedTripList = totalTripList.Where(model => string.Compare(model.Status, "ended", true) == 0).ToList();

                        if (totalEndedTripList != null && totalEndedTripList.Count > 0)
                        {
                            tripFare = totalEndedTripList.Sum(cm => cm.TripFare);
                            txtDriverEarningTotalEarningAmount.Text = tripFare.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today) + "\n" + Resources.GetString(Resource.String.text_earningmsg);
                            txtDriverEarningTotalCompletedTripCount.Text = totalEndedTripList.Count.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totaltrip);
                        }
                        else
                        {
                            txtDriverEarningTotalEarningAmount.Text = zerocount.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today) + "\n" + Resources.GetString(Resource.String.text_earningmsg);
                            txtDriverEarningTotalCompletedTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totaltrip);
                        }

                        // The reset matters here: without it, today's rating sum and count would
                        // be added into the all-time average.
                        tripFare = 0;
                        avgRating = 0;
                        driverRating = 0;
                        driverRatingCount = 0;

                        var totalCancelledTripList = totalTripList.Where(model => string.Compare(model.Status, "cancelled", true) == 0).ToList();

                        if (totalCancelledTripList != null && totalCancelledTripList.Count > 0)
                        {
                            txtDriverEarningTotalCanceledTripCount.Text = totalCancelledTripList.Count.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totalcancelled);
                        }
                        else
                        {
                            txtDriverEarningTotalCanceledTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totalcancelled);
                        }

                        // As with today's figures, ratings come from trips of every status. For
                        // example, totals of 20 over 5 ratings give 4.
                        foreach (var tripItem in totalTripList)
                        {
                            if (tripItem.DriverRateList != null && tripItem.DriverRateList.Count > 0)
                            {
                                driverRating += tripItem.DriverRateList.Sum(rateModel => rateModel.RatingValue);
                                driverRatingCount += tripItem.DriverRateList.Count;
                            }
                        }
                        if (driverRating > 0 && driverRatingCount > 0)
                        {
                            avgRating = (driverRating / driverRatingCount);
                        }
                        txtDriverEarningTotalRatingValue.Text = avgRating.ToString("0") + "\n" + Resources.GetString(Resource.String.text_eratingmsg);
                    }
                    else
                    {
                        txtDriverEarningTotalEarningAmount.Text = zerocount.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today) + "\n" + Resources.GetString(Resource.String.text_earningmsg);
                        txtDriverEarningTotalCanceledTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totalcancelled);
                        txtDriverEarningTotalCompletedTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totaltrip);
                        txtDriverEarningTotalRatingValue.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_eratingmsg);
                    }

                    // The amount due sums ended trips whose BalancedCleared equals 0. For example,
                    // ended fares of 10 and 15, where only the first has BalancedCleared 0, give
                    // 10.
                    var amounDueTripList = tripDetailsList.Where(model => model.BalancedCleared == 0 && string.Compare(model.Status, "ended", true) == 0).ToList();

                    if (amounDueTripList != null && amounDueTripList.Count > 0)
                    {
                        tripFare = amounDueTripList.Sum(cm => cm.TripFare);
                        txtDriverEarningAmountDueAmount.Text = tripFare.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today);
                    }
                    else
                    {
                        txtDriverEarningAmountDueAmount.Text = zerocount.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today);
                    }

                }
                else
                {
                    // An empty list sets all nine figure views to zero, so stale values from an
                    // earlier snapshot are overwritten.
                    txtDriverEarningTodayEarningAmount.Text = zerocount.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today) + "\n" + Resources.GetString(Resource.String.text_earningmsg);
                    txtDriverEarningTodayCanceledTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totalcancelled);
                    txtDriverEarningTodayCompletedTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totaltrip);
                    txtDriverEarningTodayRatingValue.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_eratingmsg);

                    txtDriverEarningTotalEarningAmount.Text = zerocount.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today) + "\n" + Resources.GetString(Resource.String.text_earningmsg);
                    txtDriverEarningTotalCanceledTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totalcancelled);
                    txtDriverEarningTotalCompletedTripCount.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_totaltrip);
                    txtDriverEarningTotalRatingValue.Text = zerocount.ToString("0") + "\n" + Resources.GetString(Resource.String.text_eratingmsg);

                    txtDriverEarningAmountDueAmount.Text = zerocount.ToString("0.##") + " " + Resources.GetString(Resource.String.text_today);
                }
            }
            catch (Exception ex)
            {
                // Any failure while formatting or reading resources leaves some views updated and
                // others unchanged; the error is shown and reported.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null) errorProperties["MethodName"] = nameof(SetUIFromModel);
                Crashes.TrackError(ex, errorProperties);
            }
        }

        private void DriverEarningBackBtn_Click(object sender, EventArgs e)
        {
            // MainActivity is started before Finish, so this screen leaves the back stack once the
            // main screen opens.
            StartActivity(typeof(MainActivity));
            Finish();
        }

        /// <summary>
        /// Builds a new dialog with a close button on each call. Its own exceptions are only
        /// reported, never rethrown, so a failing dialog cannot trigger another call from the same
        /// catch block.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string negativeBtnText = Resources.GetString(Resource.String.um_close);

                // This local builder hides the alert field, so showing an error leaves the
                // progress dialog state untouched.
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);

                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(negativeBtnText, (senderAlert, args) =>
                {
                    // The close button disposes the builder of this one dialog.
                    alert.Dispose();
                });
                alert.Show();
            }
            catch (Exception e)
            {
                if (errorProperties != null) errorProperties["MethodName"] = nameof(ShowError);
                Crashes.TrackError(e, errorProperties);
            }
        }

        /// <summary>
        /// Shows a loader layout that cannot be cancelled by back press or outside taps. The
        /// builder and the dialog are kept in fields so CloseProgressDialogue can dismiss it.
        /// </summary>
        private void ShowProgressDialogue()
        {
            alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.progress_loader);
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }

        /// <summary>
        /// Checks alert rather than alertDialog, because ShowProgressDialogue sets both together.
        /// </summary>
        private void CloseProgressDialogue()
        {
            if (alert != null)
            {
                // After Dismiss, both fields are cleared, so a second call finds alert null and
                // does nothing.
                alertDialog.Dismiss();
                alertDialog = null;
                alert = null;
            }
        }
    }
}
