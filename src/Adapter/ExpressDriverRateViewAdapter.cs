/*
 * Feeds an Android list with one row per driver rating. Each row shows the rider's name, star
 * rating, date, written comment and avatar. GetView reuses a recycled row when the list supplies
 * one and otherwise inflates a new one, then overwrites every shown field from the item at that
 * position. The avatar is loaded from the rider's profile URL, or a generic avatar is used
 * instead. Errors while building a row are sent to App Center, and the row is returned as is.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using ExpressDriver.DataModels;
using Microsoft.AppCenter.Crashes;
using Refractored.Controls;

namespace ExpressDriver.Adapter
{
    internal class ExpressDriverRateViewAdapter : BaseAdapter<RateDriverModel>
    {
        /// <summary>
        /// Kept by reference from the caller, so Count and the indexer reflect later edits to that
        /// list.
        /// </summary>
        private List<DataModels.RateDriverModel> datasource;
        private Context context;
        public ExpressDriverRateViewAdapter(Context context, List<DataModels.RateDriverModel> data)
        {
            this.context = context;
            this.datasource = data;
        }

        public override RateDriverModel this[int position]
        {
            get
            {
                return datasource[position];
            }
        }

        public override int Count
        {
            get
            {
                return datasource.Count;
            }
        }

        public override long GetItemId(int position)
        {
            // The position doubles as the id, so ids are not stable when the list changes.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Recycling convertView saves an inflation per row. Because each field below is
            // assigned on every call, no data from the row's previous item remains.
            View view = convertView;
            try
            {

                if (view == null)
                {
                    view = LayoutInflater.From(context).Inflate(Resource.Layout.driverrateviewlayout, null, false);
                }

                var item = datasource[position];
                var txtViewName = (TextView)view.FindViewById(Resource.Id.txtViewName);
                txtViewName.Text = item.RiderName;

                var txtRateValue = (RatingBar)view.FindViewById(Resource.Id.txtRateValue);
                // Zero or negative ratings show as empty stars: -1 or 0 gives 0, while a rating of
                // 4 shows 4 stars.
                if (item.RatingValue > 0)
                {
                    txtRateValue.Rating = item.RatingValue;
                }
                else
                {
                    txtRateValue.Rating = 0;
                }
                var txtViewDate = (TextView)view.FindViewById(Resource.Id.txtViewDate);
                // Formats with a three-letter month, a two-digit day and a four-digit year, using
                // month names from the device culture.
                txtViewDate.Text = item.Timestamp.ToString("MMM dd, yyyy");

                var txtViewDetails = (TextView)view.FindViewById(Resource.Id.txtViewDetails);
                txtViewDetails.Text = item.RateDetail;

                var txtImageView = (CircleImageView)view.FindViewById(Resource.Id.txtImageView);
                // Riders with no profile URL, or only whitespace, get the generic avatar drawable,
                // which also clears a picture left on a recycled row.
                if (string.IsNullOrEmpty(datasource[position].RiderProfile) || string.IsNullOrWhiteSpace(datasource[position].RiderProfile))
                {
                    txtImageView.SetImageResource(Resource.Drawable.ic_gen_avatar);
                }
                else
                {
                    if (!string.IsNullOrEmpty(item.RiderProfile) && !string.IsNullOrWhiteSpace(item.RiderProfile))
                    {
                        // Loads asynchronously with up to 3 retries 200 ms apart, downsampled to
                        // 500×500.
                        FFImageLoading.ImageService.Instance.LoadUrl(item.RiderProfile)
                              .Retry(3, 200)
                              .DownSample(500, 500)
                              .Into(txtImageView);
                    }

                }


            }
            catch (Exception ex)
            {
                // If inflation failed, the returned view is the incoming convertView and may be
                // null.
                Crashes.TrackError(ex);
            }
            return view;
        }
    }
}
