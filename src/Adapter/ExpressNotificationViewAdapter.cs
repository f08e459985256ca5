/*
 * Binds notifications to list rows showing title, body, a 24-hour creation time and an avatar.
 * Rows are reused from convertView, so the avatar is set on every call: a placeholder drawable
 * when the entry has no image address, otherwise an FFImageLoading request for the URL.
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
using FFImageLoading;

namespace ExpressDriver.Adapter
{
    public class ExpressNotificationViewAdapter : BaseAdapter<NotificationModel>
    {
        List<NotificationModel> datasource;
        Context context;

        public ExpressNotificationViewAdapter(Context context, List<NotificationModel> data)
        {
            this.context = context;
            this.datasource = data;
        }

        public override NotificationModel this[int position]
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
                        Resource.Layout.notification_recyclerview_item, null, false);
                NotificationModel item = datasource[position];

                TextView txtTitle = (TextView)view.FindViewById(Resource.Id.txtNotificationTitle);
                txtTitle.Text = item.Title;

                TextView txtBody = (TextView)view.FindViewById(Resource.Id.txtNotificationBody);
                txtBody.Text = item.Body;

                TextView txtDate = (TextView)view.FindViewById(Resource.Id.txtNotificationCreatedOn);
                // HH is the 24-hour clock, unlike the 12-hour format used in the history list.
                txtDate.Text = item.CreatedOn.ToString("dd/MM/yyyy HH:mm");

                ImageView imgAvatar = (ImageView)view.FindViewById(Resource.Id.imgNotification);

                // Empty or whitespace-only image text falls back to the bundled placeholder, which
                // also replaces any picture left over from a recycled row.
                if (string.IsNullOrEmpty(datasource[position].Image) || string.IsNullOrWhiteSpace(datasource[position].Image))
                    imgAvatar.SetImageResource(Resource.Drawable.profile_small_icon);
                else if (!string.IsNullOrEmpty(item.Image) && !string.IsNullOrWhiteSpace(item.Image))
                    ImageService.Instance.LoadUrl(item.Image)
                        .Retry(3, 200)
                        .DownSample(50, 50)
                        .Into(imgAvatar);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return view;
        }
    }
}
