/*
 * Builds and posts a notification that opens MainActivity when tapped, using a custom layout for
 * the title and message. NotifyVersion26 and NotifyOtherVersions both read the same two string
 * resources and pass them to showNotification. Both log any exception to App Center instead of
 * letting it reach the caller. On Android 8.0 and later, showNotification creates the notification
 * channel before posting, because a notification sent to a channel that does not exist is not
 * shown.
 */
using Android.App;
using Android.Content;
using Microsoft.AppCenter.Crashes;
using Android.Widget;
using Android.OS;
using System;

namespace ExpressDriver.Helpers
{
    public class NotificationHelper : Java.Lang.Object
    {
       
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        public const string PRIMARY_CHANNEL = "Urgent";

        public const int NOTIFY_ID = 100;
        public void NotifyVersion26(Context context,
              Android.Content.Res.Resources res,
              NotificationManager manager)
        {

            try
            {
                string message = Application.Context.Resources.GetString(ExpressDriver.Resource.String.error_new_order_notification);
                string title = Application.Context.Resources.GetString(ExpressDriver.Resource.String.app_name);
                showNotification(context, manager, title, message);
            }
            catch (Exception e)
            {

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        public void NotifyOtherVersions(Context context,
             Android.Content.Res.Resources res,
             NotificationManager manager)
        {
            try
            {
                string message = Application.Context.Resources.GetString(ExpressDriver.Resource.String.error_new_order_notification);
                string title = Application.Context.Resources.GetString(ExpressDriver.Resource.String.app_name);
                showNotification(context, manager, title, message);
            }
            catch (Exception e)
            {

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

        }

        

        /// <summary>
        /// Fills the title, message and icon views of the notification layout, so that layout must
        /// contain these ids.
        /// </summary>
        private RemoteViews getCustomDesign(Context context, string title, string message)
        {

            RemoteViews remoteViews = new RemoteViews(context.PackageName, ExpressDriver.Resource.Layout.notification);
            remoteViews.SetTextViewText(ExpressDriver.Resource.Id.title, title);
            remoteViews.SetTextViewText(ExpressDriver.Resource.Id.message, message);
            remoteViews.SetImageViewResource(ExpressDriver.Resource.Id.icon, ExpressDriver.Resource.Mipmap.notification);

            return remoteViews;

        }

        public void showNotification(Context context, NotificationManager notificationManager, string title, string message)
        {
            // A random id keeps each notification separate instead of replacing the last one. It
            // also serves as the PendingIntent request code, so each intent stays distinct.
            int notificationId = new Random().Next();
            Intent resultIntent = new Intent(context, typeof(MainActivity));
            // ClearTop closes any activities above an existing MainActivity in the task.
            resultIntent.AddFlags(ActivityFlags.ClearTop);
            // OneShot lets this pending intent be used only once.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, notificationId, resultIntent, PendingIntentFlags.OneShot);

            // This channel id must match the id of the channel created below for Android 8.0 and
            // later.
            AndroidX.Core.App.NotificationCompat.Builder mBuilder = new AndroidX.Core.App.NotificationCompat.Builder(context, "COMEXPRESSDRIVER_NOTIFICATION_NEWREQUEST_CHANNEL")
                .SetSmallIcon(ExpressDriver.Resource.Mipmap.notification_icon)
                .SetAutoCancel(true)
                 .SetVibrate(new long[] { 1000, 1000, 1000, 1000, 1000 })
                .SetOnlyAlertOnce(true)
                .SetContentIntent(pendingIntent);

            // JellyBean and later get the custom layout, and older versions fall back to the plain
            // title and text.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                //custom design layout
                mBuilder = mBuilder.SetContent(getCustomDesign(context, title, message));
            }
            else {
                //normal design
                mBuilder = mBuilder
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(ExpressDriver.Resource.Mipmap.notification);
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                //notification channel for OREO

                var channel = new NotificationChannel("COMEXPRESSDRIVER_NOTIFICATION_NEWREQUEST_CHANNEL", "COMEXPRESSDRIVER_NOTIFICATION_NEWREQUEST_CHANNELNAME", NotificationImportance.High);

              
                // Creating a channel whose id already exists does not add a duplicate, so this
                // runs on every call.
                notificationManager.CreateNotificationChannel(channel);
            }
            notificationManager.Notify(notificationId, mBuilder.Build());
        }
    }
}
