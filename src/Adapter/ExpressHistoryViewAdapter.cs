/*
 * Binds trip history entries to list rows. Each row shows the pickup and destination addresses, a
 * status text from AppDataHelper.GetTripStatusDesc, the creation time, the total fare with a
 * currency label, and the payment method. Rows are reused from convertView, and every field is set
 * again on each call, so a recycled row keeps nothing from its previous trip.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Microsoft.AppCenter.Crashes;

using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Android.Graphics;

namespace ExpressDriver.Adapter
{
    public class ExpressHistoryViewAdapter : BaseAdapter<TripDetailModel>
    {
        /// <summary>
        /// The list is held by reference, so changes to the caller's list appear once the adapter
        /// is notified.
        /// </summary>
        List<TripDetailModel> datasource;
        Context context;

        public ExpressHistoryViewAdapter(Context context, List<TripDetailModel> data)
        {
            this.context = context;
            this.datasource = data;
        }

        public override TripDetailModel this[int position]
        {
            get { return datasource[position]; }
        }
        public override int Count
        {
            get { return datasource.Count; }
        }
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            View view = convertView;
            try
            {
                if (view == null)  // otherwise create a new one
                    view = LayoutInflater.From(context).Inflate(
                        Resource.Layout.history_recyclerview_item, null, false);
                TripDetailModel item = datasource[position];

                TextView txtHistoryTripAddress = (TextView)view.FindViewById(Resource.Id.txtHistoryTripAddress);
                txtHistoryTripAddress.Text = item.PickupAddress;

                TextView txtHistoryTripStatus = (TextView)view.FindViewById(Resource.Id.txtHistoryTripStatus);
                string tripStatus = item.Status;
                txtHistoryTripStatus.Text = AppDataHelper.GetTripStatusDesc(tripStatus);
                // The comparison ignores case, so "Ended" or "ENDED" gets the first color; any
                // other status, including null, gets the second.
                if (string.Compare(tripStatus, "ended", true) == 0)
                {
                    txtHistoryTripStatus.SetTextColor(Color.ParseColor("#0AF367"));
                }
                else
                {
                    txtHistoryTripStatus.SetTextColor(Color.ParseColor("#FF0202"));
                }

                TextView txtHistoryTripDestination = (TextView)view.FindViewById(Resource.Id.txtHistoryTripDestination);
                txtHistoryTripDestination.Text = item.DestinationAddress;

                TextView txtHistoryCreatedOn = (TextView)view.FindViewById(Resource.Id.txtHistoryCreatedOn);
                // hh with tt gives a 12-hour clock with an AM/PM designator, and MMM gives the
                // abbreviated month name of the current culture.
                txtHistoryCreatedOn.Text = item.CreatedOn.ToString("dd-MMM-yyyy hh:mm:ss tt");

                TextView txtHistoryTripFare = (TextView)view.FindViewById(Resource.Id.txtHistoryTripFare);
                // 0.## drops trailing zeros and keeps at most two decimals: 12 shows as "12", 12.5
                // as "12.5" and 12.456 as "12.46".
                txtHistoryTripFare.Text = Android.App.Application.Context.Resources.GetString(Resource.String.currecy_label) + " " + item.TripTotalFare.ToString("0.##");

                TextView txtHistoryTripPaymentMethod = (TextView)view.FindViewById(Resource.Id.txtHistoryTripPaymentMethod);
                // Cash is matched regardless of case and shows the localised cash label in upper
                // case; any other type shows the stored PaymentMethod text.
                if (string.Compare(item.PaymentMethodType, "CASH", true) == 0)
                {
                    txtHistoryTripPaymentMethod.Text = Android.App.Application.Context.Resources.GetString(Resource.String.pay_option_title_cash).ToUpper();
                }
                else
                {
                    txtHistoryTripPaymentMethod.Text = item.PaymentMethod;
                }
            }
            catch (Exception ex)
            {
                // Errors are only reported, and the row is returned in whatever state it reached.
                Crashes.TrackError(ex);
            }
            return view;
        }
    }
}
