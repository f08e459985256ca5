/*
 * Feeds an Android list with contact rows. The list asks for Count and then calls GetView, which
 * fills either a recycled row or a newly inflated one from the item at that position. Each row
 * shows a name, phone and email, plus a round image taken from the item's Image URL or a fixed
 * placeholder. Any failure while building a row is reported to App Center, and the row is returned
 * as it stands.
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
    public class ExpressContactusViewAdapter : BaseAdapter<ContactusModel>
    {
        /// <summary>
        /// Held by reference, not copied, so edits to the caller's list show up in Count and the
        /// indexer. The list redraws only when the adapter is told that the data changed.
        /// </summary>
        private List<DataModels.ContactusModel> datasource;
        private Context context;
        public ExpressContactusViewAdapter(Context context, List<DataModels.ContactusModel> data)
        {
            this.context = context;
            this.datasource = data;
        }

        public override ContactusModel this[int position]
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
            // The id is just the position, so an item's id changes if the list is reordered or
            // items are inserted before it.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reusing convertView avoids inflating a layout on each scroll step. Every shown field
            // is then overwritten, so a recycled row keeps nothing visible from its previous item.
            View view = convertView;
            try
            {

                if (view == null)
                {
                    view = LayoutInflater.From(context).Inflate(Resource.Layout.contackusviewlayout, null, false);
                }

                var item = datasource[position];
                var txtViewName = (TextView)view.FindViewById(Resource.Id.txtViewName);
                txtViewName.Text = item.Name;

                var txtViewPhone = (TextView)view.FindViewById(Resource.Id.txtViewPhone);
                txtViewPhone.Text = item.PhoneNumber;

                var txtViewEmail = (TextView)view.FindViewById(Resource.Id.txtViewEmail);
                txtViewEmail.Text = item.Email;

                var txtImageView = (CircleImageView)view.FindViewById(Resource.Id.txtImageView);
                if (string.IsNullOrEmpty(datasource[position].Image) || string.IsNullOrWhiteSpace(datasource[position].Image))
                {
                    // A blank or whitespace-only URL gets the placeholder drawable, which also
                    // replaces any picture left on a recycled row.
                    txtImageView.SetImageResource(Resource.Drawable.empty_contacts);
                }
                else
                {
                    if (!string.IsNullOrEmpty(item.Image) && !string.IsNullOrWhiteSpace(item.Image))
                    {
                        // The image loads off the UI thread. A failed load is retried up to 3
                        // times, 200 ms apart, and the picture is downsampled to 500×500 to limit
                        // memory.
                        FFImageLoading.ImageService.Instance.LoadUrl(item.Image)
                              .Retry(3, 200)
                              .DownSample(500, 500)
                              .Into(txtImageView);
                    }

                }


            }
            catch (Exception ex)
            {
                // If inflation itself failed, view is still the incoming convertView, which may be
                // null when it is returned below.
                Crashes.TrackError(ex);
            }
            return view;
        }
    }
}
