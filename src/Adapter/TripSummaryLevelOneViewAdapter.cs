/*
 * Binds trips to summary rows. Each line joins a localised label, a space and a value: the
 * creation time, the rider's name, the status description, and the fare with the currency label.
 * Rows are reused from convertView, and all four lines are rewritten on every call.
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

namespace ExpressDriver.Adapter
{
    public class TripSummaryLevelOneViewAdapter : BaseAdapter<TripDetailModel>
    {
        List<TripDetailModel> datasource;
        Context context;

        public TripSummaryLevelOneViewAdapter(Context context, List<TripDetailModel> data)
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
                        Resource.Layout.trip_summary_level_one_listview, null, false);


                TextView txtTripDate = (TextView)view.FindViewById(Resource.Id.txtTripDate);
                txtTripDate.Text = Android.App.Application.Context.Resources.GetString(Resource.String.trip_summary_label) + " " + datasource[position].CreatedOn.ToString("dd-MMM-yyyy hh:mm:ss tt");

                TextView txtTripRider = (TextView)view.FindViewById(Resource.Id.txtTripRider);
                txtTripRider.Text = Android.App.Application.Context.Resources.GetString(Resource.String.trip_summary_x2_rider_label) + " " + datasource[position].RiderFullName;

                TextView txtTripStatus = (TextView)view.FindViewById(Resource.Id.txtTripStatus);
                // The status goes through AppDataHelper.GetTripStatusDesc, the same mapping the
                // history list uses.
                txtTripStatus.Text = Android.App.Application.Context.Resources.GetString(Resource.String.trip_summary_x2_status_label) + " " + AppDataHelper.GetTripStatusDesc(datasource[position].Status);

                TextView txtTripAmount = (TextView)view.FindViewById(Resource.Id.txtTripAmount);
                // The fare shown is TripFare, not the TripTotalFare used in the history list; with
                // 0.## a fare of 8.50 reads as "8.5".
                txtTripAmount.Text = Android.App.Application.Context.Resources.GetString(Resource.String.trip_summary_x2_total_fare_label) + " " + Android.App.Application.Context.Resources.GetString(Resource.String.currecy_label) + " " + datasource[position].TripFare.ToString("0.##");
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
