/*
 * Lets a driver search trips in a date range, filtered by status, and shows only the trips whose
 * driver id matches the signed-in user, using a search panel and a detail panel inside one layout.
 * Clicking Search parses the two date fields and asks the fragment's TripDetailEventListener for
 * that range; its DataChange event hands a DataSnapshot to OnTripDetailDataChange, which rebuilds
 * the lists and refreshes the ListView. Tapping a row fills the detail panel and keeps that trip
 * in CurrentTripDetail. The Ok button writes the edited fare and status through a new listener,
 * then repeats the last search. Most handlers catch every exception, report it to App Center and
 * show it through ShowError.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using System.Collections.Generic;
using System.Collections;
using ExpressDriver.DataModels;
using Firebase.Database;
using System.Linq;
using Firebase.Auth;
using ExpressDriver.EventListeners;
using AndroidX.AppCompat.App;
using System.Globalization;
using ExpressDriver.Adapter;
using ExpressDriver.Helpers;
using Google.Android.Material.TextField;
using Google.Android.Material.Snackbar;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.Fragments
{
    public class EarningsFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// The {0} slot receives an exception message; for a listener's Cancelled event with no
        /// Error the slot becomes empty.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// Extra properties sent with errors that ShowError fails to display; OnCreate adds
        /// ClassName and ShowError adds MethodName, each at most once because of the ContainsKey
        /// checks.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();

        private LinearLayout rootView;
        private LinearLayout tripSearchView;
        private LinearLayout tripDetailView;
        /// <summary>
        /// Every trip from the latest snapshot that has a non-empty status and driver_id, before
        /// the driver and status filters are applied.
        /// </summary>
        private List<TripDetailModel> tripDetailsList;
        /// <summary>
        /// The rows the ListView adapter shows. This list instance is handed to the adapter once in
        /// OnCreateView and is afterwards only cleared and refilled, never replaced, so
        /// NotifyDataSetChanged is enough to refresh the view.
        /// </summary>
        private List<TripDetailModel> tripDetailByDriverList;
        private TripSummaryLevelOneViewAdapter tripDetailLevelOneAdapter;

        private TextInputLayout tripSearchStartDateText;
        private TextInputLayout tripSearchEndDateText;

        private TextInputLayout txttripDetailViewTripRiderFullName;
        private TextInputLayout txttripDetailViewTripRiderPhone;
        private TextInputLayout txttripDetailViewTripPickupAddress;
        private TextInputLayout txttripDetailViewTripDestinationAddress;
        private TextInputLayout txttripDetailViewTripDate;
        private TextInputLayout txttripDetailViewTripFare;
        private TextInputLayout txttripDetailViewStatus;

        private Button tripSearchViewSearchbtn;
        private Button tripDetailCancelbtn;
        private Button tripDetailOkbtn;
        private ImageButton tripSearchStartDatebtn;
        private ImageButton tripSearchEndDatebtn;

        private TripDetailEventListener tripDetailEventListener;

        private Spinner spinnerTripStatus;
        private Spinner tripDetailStatusSpinner;

        /// <summary>
        /// These two flags record which date button opened the shared picker, so the single picker
        /// listener knows which text field to fill; the picker callback clears both.
        /// </summary>
        private bool isFromDateClicked;
        private bool isEndDateClicked;

        /// <summary>
        /// Compared case-insensitively with the selected code, so the "All" entry of
        /// statusDictionary matches it and the driver filter alone is applied.
        /// </summary>
        private string allTripStatus = "all";
        private DatePickerChangeDataEventListener fromDatePickerChangeEventListener;
        private ArrayAdapter tripStatusAdapter;
        private ArrayAdapter tripDetailStatusAdpater;
        private string selectedTripStatus;

        /// <summary>
        /// Hold the range of the last search: the start day at 00:00:00 and the end day at
        /// 23:59:59. The Ok button reuses them to repeat that search after a save.
        /// </summary>
        private DateTime startDataTime = DateTime.Now;
        /// <summary>
        /// Defaults shown in the date fields: the first day of the current month and today, both at
        /// midnight.
        /// </summary>
        private DateTime defaultStartDateTime;
        private DateTime endDatetime = DateTime.Now;
        private DateTime defaultEndTime;

        /// <summary>
        /// The trip open in the detail panel. It is set to null after a save, and the detail status
        /// spinner checks for that before writing to it.
        /// </summary>
        private TripDetailModel CurrentTripDetail = new TripDetailModel();
        private string[] StatusArray = { "All", "Accepted", "Ontrip", "Arrived", "Ended" };

        /// <summary>
        /// Index i here is the code for position i of both status spinners, so its order has to
        /// stay All, accepted, ontrip, arrived, ended, matching the entries of the selectTripStatus
        /// array.
        /// </summary>
        private List<TripstatusModel> statusDictionary = new List<TripstatusModel>();

        private ListView summaryTripDetailByDriverList;

        public override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // Builds the status table, the result lists and the listeners before OnCreateView
                // runs, because that method binds the adapter to tripDetailByDriverList and reads
                // the default dates.
                base.OnCreate(savedInstanceState);

                if (errorProperties != null)
                {
                    if (!errorProperties.ContainsKey("ClassName"))
                        errorProperties.Add("ClassName", "EarningsActivity");
                }

                // Codes are the lowercase values compared with the trip "status" field, while
                // descriptions are localized strings for display. "All" is a filter value only and
                // is never written to a trip.
                TripstatusModel defTripStatus = new TripstatusModel();
                defTripStatus.Code = "All";
                defTripStatus.Description = Resources.GetString(Resource.String.strAll);
                statusDictionary.Add(defTripStatus);

                defTripStatus = new TripstatusModel();
                defTripStatus.Code = "accepted";
                defTripStatus.Description = Resources.GetString(Resource.String.strAccepted);
                statusDictionary.Add(defTripStatus);

                defTripStatus = new TripstatusModel();
                defTripStatus.Code = "ontrip";
                defTripStatus.Description = Resources.GetString(Resource.String.strOnTrip);
                statusDictionary.Add(defTripStatus);

                defTripStatus = new TripstatusModel();
                defTripStatus.Code = "arrived";
                defTripStatus.Description = Resources.GetString(Resource.String.strArrived);
                statusDictionary.Add(defTripStatus);

                defTripStatus = new TripstatusModel();
                defTripStatus.Code = "ended";
                defTripStatus.Description = Resources.GetString(Resource.String.strEnded);
                statusDictionary.Add(defTripStatus);

                tripDetailsList = new List<TripDetailModel>();
                tripDetailByDriverList = new List<TripDetailModel>();

                fromDatePickerChangeEventListener = new DatePickerChangeDataEventListener();
                // One listener serves both date buttons; the click flags decide which field its
                // result goes to.
                fromDatePickerChangeEventListener.DataChange += FromDatePickerChangeEventListener_DataChange;

                tripDetailEventListener = new TripDetailEventListener();
                // DataChange delivers search results and Cancelled delivers a failed query; the
                // search button and the Ok button both go through this same instance.
                tripDetailEventListener.DataChange += TripDetailEventListener_DataChange;
                tripDetailEventListener.Cancelled += TripDetailEventListener_Cancelled;

                // Built from DateTime.Now: on day 17 of a month the fields start with day 01 and
                // day 17 of that month.
                defaultStartDateTime = new DateTime(startDataTime.Year, startDataTime.Month, 1);
                defaultEndTime = new DateTime(startDataTime.Year, startDataTime.Month, startDataTime.Day);
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view is inflated outside the try, so a failure while wiring controls still
            // returns it, with the controls set up before the failure.
            View view = inflater.Inflate(Resource.Layout.fragment_earnings, container, false);

            try
            {
                StatusArray = Context.Resources.GetStringArray(Resource.Array.selectTripStatus);

                rootView = (LinearLayout)view.FindViewById(Resource.Id.earningsFragmentRootView);
                tripSearchView = (LinearLayout)view.FindViewById(Resource.Id.tripSearchView);
                tripDetailView = (LinearLayout)view.FindViewById(Resource.Id.tripDetailView);

                tripSearchStartDatebtn = (ImageButton)view.FindViewById(Resource.Id.tripSearchViewStartDatebtn);
                tripSearchStartDatebtn.Click += TripSearchStartDatebtn_Click;

                tripSearchEndDatebtn = (ImageButton)view.FindViewById(Resource.Id.tripSearchViewEndDatebtn);
                tripSearchEndDatebtn.Click += TripSearchEndDatebtn_Click;

                tripSearchStartDateText = (TextInputLayout)view.FindViewById(Resource.Id.tripSearchViewStartDateText);
                // The search button reads the dates back from these texts, so they have to use the
                // same dd-MM-yyyy pattern that the button parses.
                tripSearchStartDateText.EditText.Text = defaultStartDateTime.ToString("dd-MM-yyyy");

                tripSearchEndDateText = (TextInputLayout)view.FindViewById(Resource.Id.tripSearchViewEndDateText);
                tripSearchEndDateText.EditText.Text = defaultEndTime.ToString("dd-MM-yyyy");

                txttripDetailViewTripDate = (TextInputLayout)view.FindViewById(Resource.Id.txttripDetailViewTripDate);
                txttripDetailViewTripFare = (TextInputLayout)view.FindViewById(Resource.Id.txttripDetailViewTripFare);
                txttripDetailViewStatus = (TextInputLayout)view.FindViewById(Resource.Id.txttripDetailViewTripStatus);
                txttripDetailViewTripRiderFullName = (TextInputLayout)view.FindViewById(Resource.Id.txttripDetailViewTripRiderFullName);
                txttripDetailViewTripRiderPhone = (TextInputLayout)view.FindViewById(Resource.Id.txttripDetailViewTripRiderPhone);
                txttripDetailViewTripPickupAddress = (TextInputLayout)view.FindViewById(Resource.Id.txttripDetailViewTripPickupAddress);
                txttripDetailViewTripDestinationAddress = (TextInputLayout)view.FindViewById(Resource.Id.txttripDetailViewTripDestinationAddress);

                spinnerTripStatus = view.FindViewById<Spinner>(Resource.Id.spinnerTripStatus);
                spinnerTripStatus.ItemSelected += SpinnerTripStatus_ItemSelected;
                // Both spinners draw their entries from the same array resource, so a given
                // position means the same statusDictionary entry in each.
                tripStatusAdapter = ArrayAdapter.CreateFromResource(Context, Resource.Array.selectTripStatus, Android.Resource.Layout.SimpleSpinnerItem);
                tripStatusAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spinnerTripStatus.Adapter = tripStatusAdapter;

                tripDetailStatusSpinner = view.FindViewById<Spinner>(Resource.Id.tripDetailStatusSpinner);
                tripDetailStatusSpinner.ItemSelected += TripDetailStatusSpinner_ItemSelected;
                tripDetailStatusAdpater = ArrayAdapter.CreateFromResource(Context, Resource.Array.selectTripStatus, Android.Resource.Layout.SimpleSpinnerItem);
                tripDetailStatusAdpater.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                tripDetailStatusSpinner.Adapter = tripDetailStatusAdpater;

                // The adapter receives the list the searches refill, so the list has to exist
                // already, which OnCreate ensures.
                tripDetailLevelOneAdapter = new TripSummaryLevelOneViewAdapter(view.Context, tripDetailByDriverList);
                summaryTripDetailByDriverList = (ListView)view.FindViewById(Resource.Id.summaryTripDetailByDriverList);
                summaryTripDetailByDriverList.Adapter = tripDetailLevelOneAdapter;
                summaryTripDetailByDriverList.ItemClick += SummaryTripDetailByDriverList_ItemClick;

                tripDetailCancelbtn = (Button)view.FindViewById(Resource.Id.tripDetailCancelbtn);
                tripDetailCancelbtn.Click += TripDetailCancelbtn_Click;

                tripDetailOkbtn = (Button)view.FindViewById(Resource.Id.tripDetailOkbtn);
                tripDetailOkbtn.Click += TripDetailOkbtn_Click;

                tripSearchViewSearchbtn = (Button)view.FindViewById(Resource.Id.tripSearchViewSearchbtn);
                tripSearchViewSearchbtn.Click += TripSearchViewSearchbtn_Click;

            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }

            return view;
        }

        private void TripSearchViewSearchbtn_Click(object sender, EventArgs e)
        {
            string selectedDateFormat = "dd-MM-yyyy";

            // The dates come from the text fields rather than from the picker, so dates typed by
            // hand go through the same checks.
            string startDate = tripSearchStartDateText.EditText.Text;
            string endDate = tripSearchEndDateText.EditText.Text;

            try
            {
                // A blank or whitespace-only start date stops the search with a snackbar, and no
                // query is sent.
                if (string.IsNullOrEmpty(startDate) || string.IsNullOrWhiteSpace(startDate))
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.errorStartDateEmptyMessage), Snackbar.LengthShort).Show();
                    return;
                }

                if (!string.IsNullOrEmpty(startDate) && !string.IsNullOrWhiteSpace(startDate))
                {
                    try
                    {
                        // ParseExact with the invariant culture accepts only text that matches the
                        // pattern exactly, so any other layout ends in the format snackbar. A
                        // failure leaves startDataTime at its earlier value.
                        DateTime st_date = DateTime.ParseExact(startDate, selectedDateFormat, CultureInfo.InvariantCulture);
                        // The start is moved to midnight so the whole first day falls inside the
                        // range.
                        startDataTime = new DateTime(st_date.Year, st_date.Month, st_date.Day, 0, 0, 0);
                    }
                    catch (FormatException)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.errorStartDateFormatErrorMessage), Snackbar.LengthShort).Show();
                        return;
                    }
                }

                if (string.IsNullOrEmpty(endDate) || string.IsNullOrWhiteSpace(endDate))
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.errorEndDateEmptyMessage), Snackbar.LengthShort).Show();
                    return;
                }

                if (!string.IsNullOrEmpty(endDate) && !string.IsNullOrWhiteSpace(endDate))
                {
                    try
                    {
                        DateTime end_date = DateTime.ParseExact(endDate, selectedDateFormat, CultureInfo.InvariantCulture);
                        // Setting 23:59:59 makes the end day inclusive: an end text for day 20
                        // takes in trips created up to the last second of day 20.
                        endDatetime = new DateTime(end_date.Year, end_date.Month, end_date.Day, 23, 59, 59);
                    }
                    catch (FormatException)
                    {
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.errorEndDateFormatErrorMessage), Snackbar.LengthShort).Show();
                        return;
                    }
                }

                // The query runs asynchronously; its results arrive later through
                // TripDetailEventListener_DataChange.
                tripDetailEventListener.Create(startDataTime, endDatetime);
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void TripSearchEndDatebtn_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog's Show returns without waiting for a choice, so the flags set just
                // after it are in place before the picker callback fires.
                ShowDatePickerDialog();
                isEndDateClicked = true;
                isFromDateClicked = false;
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void TripSearchStartDatebtn_Click(object sender, EventArgs e)
        {
            try
            {
                ShowDatePickerDialog();
                isFromDateClicked = true;
                isEndDateClicked = false;
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        public void ShowDatePickerDialog()
        {
            try
            {
                DateTime dt = DateTime.Now;
                // Android's DatePickerDialog counts months from 0, hence Month - 1; the dialog
                // always opens on today, whatever the field already holds.
                DatePickerDialog fromDatePickerDialog = new DatePickerDialog(Context, fromDatePickerChangeEventListener, dt.Year, dt.Month - 1, dt.Day);
                fromDatePickerDialog.Show();
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void TripDetailEventListener_Cancelled(object sender, EventArgs e)
        {
            try
            {
                // Only a cancellation raised by a TripDetailEventListener is reported. Its Error
                // may be null, in which case the detail part of the message is empty.
                if (sender != null && sender is TripDetailEventListener)
                {
                    TripDetailEventListener listener = (sender as TripDetailEventListener);
                    ShowError("Error", string.Format(ERROR_TEMPLATE, listener.Error?.Message));

                    return;
                }
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void TripDetailEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is TripDetailEventListener)
                {
                    TripDetailEventListener listener = (sender as TripDetailEventListener);
                    // Hands the query result to the method that rebuilds both lists and the
                    // ListView.
                    OnTripDetailDataChange(listener.Snapshot);

                    return;
                }
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void TripDetailCancelbtn_Click(object sender, EventArgs e)
        {
            // Leaves CurrentTripDetail as it is, so edits already made to that model through the
            // status spinner stay in memory without being saved.
            HideTripDetailView();
        }

        public void HideTripDetailView()
        {
            try
            {
                // The search panel and the detail panel share one layout and are switched by
                // visibility; the result list stays filled.
                tripSearchView.Visibility = ViewStates.Visible;
                tripDetailView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void SpinnerTripStatus_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                // The position maps straight onto statusDictionary; position 0 yields "All", which
                // the search treats as no status filter.
                if ((e.Position >= 0) && (e.Position < statusDictionary.Count))
                {
                    selectedTripStatus = Convert.ToString(statusDictionary[e.Position].Code);
                }
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void TripDetailStatusSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                // CurrentTripDetail is set to null after a save, so the guard keeps a later
                // spinner event from dereferencing it. Position 0 is "All", which is no status.
                if ((e.Position > 0) && (e.Position < statusDictionary.Count) && (CurrentTripDetail != null))
                {
                    // Changes the status on the model in memory only; it is saved when Ok is
                    // pressed.
                    CurrentTripDetail.Status = Convert.ToString(statusDictionary[e.Position].Code);
                }
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        public string UppercaseFirst(string s)
        {
            // Check for empty string.
            try
            {
                // Null and "" both return an empty string, so the method never returns null.
                if (string.IsNullOrEmpty(s))
                {
                    return string.Empty;
                }

                char[] chars = s.ToCharArray();
                // Only the first character changes: "ontrip" becomes "Ontrip", and the other
                // characters keep their case.
                chars[0] = char.ToUpper(chars[0]);
                return new string(chars);
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
                return s;
            }
        }

        private void FromDatePickerChangeEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DatePickerChangeDataEventListener)
                {
                    DatePickerChangeDataEventListener listener = (sender as DatePickerChangeDataEventListener);
                    // SelectedMonth is zero-based like the dialog's month, so it is raised by one;
                    // a month index of 2 with day 9 is written as "09-03-" followed by the year.
                    if (isFromDateClicked == true)
                    {
                        tripSearchStartDateText.EditText.Text = new DateTime(listener.SelectedYear, listener.SelectedMonth + 1, listener.SelectedDayOfMonth).ToString("dd-MM-yyyy");
                    }
                    if (isEndDateClicked == true)
                    {
                        tripSearchEndDateText.EditText.Text = new DateTime(listener.SelectedYear, listener.SelectedMonth + 1, listener.SelectedDayOfMonth).ToString("dd-MM-yyyy");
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
                // Clearing both flags on every path means a picker result that arrives without a
                // button click fills neither field.
                isFromDateClicked = false;
                isEndDateClicked = false;
            }
        }

        public void OnTripDetailDataChange(DataSnapshot snapshot)
        {
            double tripFare = 0;
            bool checkFloat;

            TripDetailModel td = null;

            string sourceDataFormat = "dd/MM/yyyy HH:mm:ss";
            string targetDateFormat = "yyyy-MM-dd HH:mm:ss";
            // Stays empty when no user is signed in. Every kept trip has a non-empty driver_id, so
            // in that case none of them passes the driver filter.
            string driverId = string.Empty;

            try
            {
                // Both lists are cleared before refilling so that repeated searches do not pile up
                // duplicates, and an empty result leaves no rows of an earlier search.
                tripDetailsList.Clear();
                tripDetailByDriverList.Clear();

                if (snapshot.ChildrenCount > 0)
                {
                    // Each child is one trip record, keyed by its trip id.
                    IEnumerable<DataSnapshot> tripDetails = snapshot.Children.ToEnumerable();

                    if (AppDataHelper.GetCurrentUser() != null)
                    {
                        driverId = AppDataHelper.GetCurrentUser().Uid;
                    }

                    foreach (DataSnapshot ds in tripDetails)
                    {
                        // Records without a non-empty status or driver_id are skipped entirely;
                        // every other field is optional and stays at the model's default when
                        // absent.
                        if (ds.HasChild("status") == true && !string.IsNullOrEmpty(Convert.ToString(ds.Child("status").Value))
                            && ds.HasChild("driver_id") == true && !string.IsNullOrEmpty(Convert.ToString(ds.Child("driver_id").Value)))
                        {
                            td = new TripDetailModel();
                            td.UID = Convert.ToString(ds.Key);
                            td.Status = Convert.ToString(ds.Child("status").Value);

                            if (ds.HasChild("driver_name") == true) { td.DriverFullName = Convert.ToString(ds.Child("driver_name").Value); }
                            if (ds.HasChild("driver_phone") == true) { td.DriverPhone = Convert.ToString(ds.Child("driver_phone").Value); }
                            if (ds.HasChild("driver_profileUrl") == true) { td.DriverProfileUrl = Convert.ToString(ds.Child("driver_profileUrl").Value); }

                            if (ds.HasChild("driver_id") == true) { td.DriverUID = Convert.ToString(ds.Child("driver_id").Value); }

                            if (ds.HasChild("rider_id") == true) { td.RiderUID = Convert.ToString(ds.Child("rider_id").Value); }
                            if (ds.HasChild("rider_name") == true) { td.RiderFullName = Convert.ToString(ds.Child("rider_name").Value); }
                            if (ds.HasChild("rider_phone") == true) { td.RiderPhone = Convert.ToString(ds.Child("rider_phone").Value); }

                            if (ds.HasChild("payment_method") == true) { td.PaymentMethod = Convert.ToString(ds.Child("payment_method").Value); }

                            if (ds.HasChild("destination_address") == true) { td.DestinationAddress = Convert.ToString(ds.Child("destination_address").Value); }
                            if (ds.HasChild("pickup_address") == true) { td.PickupAddress = Convert.ToString(ds.Child("pickup_address").Value); }
                            if (ds.HasChild("fares") == true)
                            {
                                // Parsed with the invariant culture, so "12.5" reads as 12.5 on
                                // any device locale. When parsing fails TripFare keeps its
                                // default, because tripFare is copied only on success.
                                checkFloat = double.TryParse(Convert.ToString(ds.Child("fares").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out tripFare);
                                if (checkFloat == true)
                                    td.TripFare = tripFare;
                            }

                            try
                            {
                                // created_at is tried first as day/month/year with slashes, then
                                // as year-month-day with dashes. If neither fits, CreatedOn keeps
                                // its default and the trip is still listed.
                                td.CreatedOn = DateTime.ParseExact(Convert.ToString(ds.Child("created_at").Value), sourceDataFormat, CultureInfo.InvariantCulture);
                            }
                            catch (FormatException)
                            {
                                try
                                {
                                    td.CreatedOn = DateTime.ParseExact(Convert.ToString(ds.Child("created_at").Value), targetDateFormat, CultureInfo.InvariantCulture);
                                }
                                catch (Exception iex)
                                {
                                    Crashes.TrackError(iex);
                                }

                            }
                            catch (Exception iex)
                            {
                                Crashes.TrackError(iex);
                            }

                            tripDetailsList.Add(td);
                        }
                    }

                    if (tripDetailsList != null && tripDetailsList.Count > 0)
                    {
                        // string.Compare with ignoreCase returns 0 for "All" and "all". A null
                        // selectedTripStatus compares as unequal, so the else branch runs, and
                        // since every kept trip has a non-empty status, nothing passes.
                        if (string.Compare(selectedTripStatus, allTripStatus, true) == 0)
                        {
                            // Only the signed-in driver's trips are kept, compared without regard
                            // to case.
                            List<TripDetailModel> filteredTripDetailByDriverList = tripDetailsList.Where(model => string.Compare(model.DriverUID, driverId, true) == 0).ToList<TripDetailModel>();

                            foreach (TripDetailModel tdd in filteredTripDetailByDriverList)
                            {
                                tripDetailByDriverList.Add(tdd);
                            }
                        }
                        else
                        {
                            // Status and driver must both match; for example, selecting "ended"
                            // keeps only this driver's trips whose status is "ended", "Ended" or
                            // any other casing.
                            List<TripDetailModel> filteredTripDetailByDriverList = tripDetailsList.Where(model => string.Compare(model.Status, selectedTripStatus, true) == 0 && string.Compare(model.DriverUID, driverId, true) == 0).ToList<TripDetailModel>();

                            foreach (TripDetailModel tdf in filteredTripDetailByDriverList)
                            {
                                tripDetailByDriverList.Add(tdf);
                            }
                        }

                        // Called before the empty check so that a search with no matches also
                        // empties the visible list.
                        tripDetailLevelOneAdapter.NotifyDataSetChanged();

                        if (tripDetailByDriverList.Count == 0)
                        {
                            ShowError(Resources.GetString(Resource.String.GenericViewRecordsOperationFailedTitle), Resources.GetString(Resource.String.GenericViewRecordsOperationFailedMessage));
                        }
                    }
                    else
                    {
                        // Reached when the snapshot had children but none had both a status and a
                        // driver_id.
                        ShowError(Resources.GetString(Resource.String.GenericViewRecordsOperationFailedTitle), Resources.GetString(Resource.String.GenericViewRecordsOperationFailedMessage));

                        tripDetailLevelOneAdapter.NotifyDataSetInvalidated();
                    }
                }
                else
                {
                    // Reached when the query returned no children at all; the message is the same
                    // as in the other empty cases.
                    ShowError(Resources.GetString(Resource.String.GenericViewRecordsOperationFailedTitle), Resources.GetString(Resource.String.GenericViewRecordsOperationFailedMessage));

                    tripDetailLevelOneAdapter.NotifyDataSetInvalidated();
                }
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void SummaryTripDetailByDriverList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                tripSearchView.Visibility = ViewStates.Gone;
                tripDetailView.Visibility = ViewStates.Visible;

                // e.Position indexes tripDetailByDriverList, which is the list the adapter shows.
                var tripDetail = tripDetailByDriverList.ElementAt(e.Position);

                if (tripDetail != null)
                {
                    CurrentTripDetail = tripDetail;

                    // Shown as 12-hour time with an AM/PM marker, unlike the dd-MM-yyyy pattern of
                    // the search fields.
                    txttripDetailViewTripDate.EditText.Text = CurrentTripDetail.CreatedOn.ToString("dd-MMM-yyyy hh:mm:ss tt");
                    // "0.##" keeps at most two decimals, so 7.456 is shown as "7.46", and Ok saves
                    // the rounded value because it reads the fare back from this text.
                    txttripDetailViewTripFare.EditText.Text = CurrentTripDetail.TripFare.ToString("0.##");

                    // The stored status is matched to a code without regard to case to find its
                    // localized description. If none matches, the status field keeps the text it
                    // had before.
                    var foundStatus = statusDictionary.Where(model => string.Compare(model.Code, CurrentTripDetail.Status, true) == 0).FirstOrDefault();

                    if (foundStatus != null)
                    {
                        txttripDetailViewStatus.EditText.Text = foundStatus.Description;
                    }

                    txttripDetailViewTripRiderFullName.EditText.Text = CurrentTripDetail.RiderFullName;
                    txttripDetailViewTripRiderPhone.EditText.Text = CurrentTripDetail.RiderPhone;
                    txttripDetailViewTripPickupAddress.EditText.Text = CurrentTripDetail.PickupAddress;
                    txttripDetailViewTripDestinationAddress.EditText.Text = CurrentTripDetail.DestinationAddress;
                }
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void TripDetailOkbtn_Click(object sender, EventArgs e)
        {
            try
            {
                // A separate listener instance is used for the save, so the save does not go
                // through the handlers on the search listener.
                TripDetailEventListener tde = new TripDetailEventListener();
                CurrentTripDetail.TripFare = Convert.ToDouble(txttripDetailViewTripFare.EditText.Text);

                // The trip key is passed to Create before Update sends the edited model.
                tde.Create(CurrentTripDetail.UID);
                tde.Update(CurrentTripDetail);

                // Cleared so that a later selection event on the detail spinner cannot change a
                // trip that has already been saved.
                CurrentTripDetail = null;

                tripSearchView.Visibility = ViewStates.Visible;
                tripDetailView.Visibility = ViewStates.Gone;

                // Repeats the last search so the list reflects the saved trip; the result arrives
                // through DataChange like any other search.
                tripDetailEventListener.Create(startDataTime, endDatetime);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
            }
        }

        public void ShowError(string title, string errorMessage)
        {
            try
            {
                // Built on the fragment's Context; the catch below covers a failure to show the
                // dialog.
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Context);

                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                // The negative button only disposes the builder; closing the dialog is left to the
                // AlertDialog itself.
                alert.SetNegativeButton("Ok", (senderAlert, args) => {
                    alert.Dispose();
                });

                alert.Show();
            }
            catch (Exception ex)
            {
                if (errorProperties != null)
                {
                    if (!errorProperties.ContainsKey("MethodName"))
                        errorProperties.Add("MethodName", "ShowError");
                }

                // Reports the dialog failure together with the ClassName and MethodName properties
                // collected earlier.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }
    }
}
