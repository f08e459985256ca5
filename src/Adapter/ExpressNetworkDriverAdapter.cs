/*
 * Lists drivers by name and phone number in rows reused from convertView, with both text fields
 * set again on every call so a recycled row shows only the current driver.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Microsoft.AppCenter.Crashes;

using ExpressDriver.DataModels;

namespace ExpressDriver.Adapter
{
    public class ExpressNetworkDriverAdapter : BaseAdapter<DriverModel>
    {
        List<DriverModel> datasource;
        Context context;

        public ExpressNetworkDriverAdapter(Context context, List<DriverModel> data)
        {
            this.context = context;
            this.datasource = data;
        }

        public override DriverModel this[int position]
        {
            get { return datasource[position]; }
        }
        public override int Count
        {
            get { return datasource.Count; }
        }
        /// <summary>
        /// The position serves as the row id, so an id follows the place in the list and not the
        /// driver.
        /// </summary>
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
                        Resource.Layout.networkdriver_recyclerview_item, null, false);
                DriverModel item = datasource[position];

                TextView txtName = (TextView)view.FindViewById(Resource.Id.txtNetworkDriverName);
                txtName.Text = item.FullName;

                TextView txtAddress = (TextView)view.FindViewById(Resource.Id.txtNetworkDriverAddress);
                // The phone number goes into the view whose id is txtNetworkDriverAddress.
                txtAddress.Text = item.Phone;
            }
            catch (Exception ex)
            {
                // A failed bind is only reported to Crashes, and the view is returned in whatever
                // state it reached.
                Crashes.TrackError(ex);
            }
            return view;
        }
    }
}
