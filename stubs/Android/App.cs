// Stand-in for Android.App and Android.OS of Xamarin.Android: activities, dialogs and
// notifications, driven by the stand-in device.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using StandIn;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Activity and Dialog keep only their own state (content view, result code and data, showing
    /// flag, buttons) and pass activity starts, finishing, dialog display and removal, permission
    /// requests, UI-thread work and layout inflation to Device.Current. The alert dialog builders
    /// collect a title, message, layout and buttons, then copy them into a new dialog on Create.
    /// Notifications and channels are handed to the device in the same way, and build information
    /// is fixed.
    /// </summary>
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
    [Flags]
    public enum PendingIntentFlags { OneShot = 1073741824, UpdateCurrent = 134217728, Immutable = 67108864 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public class ContextThemeWrapper : ContextWrapper { }

    public class Activity : ContextThemeWrapper
    {
        internal ActivityState State;
        internal View ContentView;
        internal readonly Window window = new Window();

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public Window Window => window;
        public Application Application => (Application)Android.App.Application.Context;
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        /// <summary>
        /// Each read returns a new FragmentManager with no members, whereas an Android activity
        /// returns its own manager, which offers fragment transactions.
        /// </summary>
        public FragmentManager FragmentManager => new FragmentManager();

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResID) => ContentView = Device.Current.Inflate(this, layoutResID);
        public void SetContentView(View view) => ContentView = view;
        public T FindViewById<T>(int id) where T : View => (T)ContentView?.FindViewById(id);
        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public virtual void Finish() => Device.Current.Finish(this);
        public override void StartActivity(Intent intent) => Device.Current.StartActivity(this, intent, -1);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Device.Current.StartActivity(this, intent, requestCode);
        public void StartActivityForResult(Type type, int requestCode) => StartActivityForResult(new Intent(this, type), requestCode);
        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        public void RequestPermissions(string[] permissions, int requestCode) => Device.Current.RequestPermissions(this, permissions, requestCode);
        public void RunOnUiThread(Action action) => Device.Current.RunOnUiThread(action);
    }

    internal enum ActivityState { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

    public class Application : ContextWrapper
    {
        private static readonly Application instance = new Application();
        public static Context Context => instance;
    }

    public class FragmentManager : Java.Lang.Object { }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public string Title { get; set; }
        public string Message { get; set; }
        public View ContentView { get; set; }
        public bool Cancelable { get; private set; } = true;
        public bool IsShowing { get; private set; }
        public Window Window { get; } = new Window();
        internal readonly List<DialogButton> Buttons = new List<DialogButton>();
        internal Activity Owner => Context as Activity;
        /// <summary>What the device prints in place of views for pickers.</summary>
        internal string Description;
        internal Action<string> PickerAnswer;

        public event EventHandler<DialogClickEventArgs> DismissEvent;
        public event EventHandler CancelEvent;

        public void SetTitle(string title) => Title = title;
        public void SetCancelable(bool cancelable) => Cancelable = cancelable;
        public void SetContentView(int layoutResID) => ContentView = Device.Current.Inflate(Context, layoutResID);
        public void SetContentView(View view) => ContentView = view;
        public T FindViewById<T>(int id) where T : View => (T)ContentView?.FindViewById(id);
        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            Device.Current.ShowDialog(this);
        }
        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Device.Current.RemoveDialog(this);
            DismissEvent?.Invoke(this, new DialogClickEventArgs(0));
        }
        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    internal class DialogButton
    {
        public int Which;
        public string Text;
        public EventHandler<DialogClickEventArgs> Handler;
    }

    /// <summary>Shared by the Android.App and AppCompat alert dialog builders.</summary>
    public abstract class AlertDialogBuilder<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertDialogBuilder<TBuilder, TDialog> where TDialog : Dialog
    {
        private readonly Context context;
        private readonly List<DialogButton> buttons = new List<DialogButton>();
        private string title, message;
        private int viewLayout;
        private bool cancelable = true;

        protected AlertDialogBuilder(Context context) { this.context = context; }
        protected abstract TDialog NewDialog(Context context);

        public TBuilder SetTitle(string text) { title = text; return (TBuilder)this; }
        public TBuilder SetMessage(string text) { message = text; return (TBuilder)this; }
        /// <summary>
        /// The resource id is ignored and no icon is kept, unlike Android, where this sets the icon
        /// shown in the dialog's title.
        /// </summary>
        public TBuilder SetIcon(int resId) => (TBuilder)this;
        public TBuilder SetView(int layoutResId) { viewLayout = layoutResId; return (TBuilder)this; }
        public TBuilder SetCancelable(bool value) { cancelable = value; return (TBuilder)this; }
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(-1, text, handler);
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(-2, text, handler);

        private TBuilder AddButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons.RemoveAll(b => b.Which == which);
            buttons.Add(new DialogButton { Which = which, Text = text, Handler = handler });
            return (TBuilder)this;
        }

        public TDialog Create()
        {
            var dialog = NewDialog(context);
            dialog.Title = title;
            dialog.Message = message;
            dialog.SetCancelable(cancelable);
            dialog.ContentView = viewLayout != 0 ? Device.Current.Inflate(context, viewLayout) : null;
            dialog.Buttons.AddRange(buttons);
            return dialog;
        }

        public TDialog Show()
        {
            var dialog = Create();
            dialog.Show();
            return dialog;
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }

        public class Builder : AlertDialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context) { }
            protected override AlertDialog NewDialog(Context context) => new AlertDialog(context);
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public interface IOnDateSetListener : Android.Runtime.IJavaObject
        {
            void OnDateSet(Android.Widget.DatePicker view, int year, int month, int dayOfMonth);
        }

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new Android.Widget.DatePicker(context) { DateTime = new DateTime(year, monthOfYear + 1, dayOfMonth) };
            Description = "date picker " + DatePicker.DateTime.ToString("yyyy-MM-dd");
            PickerAnswer = text =>
            {
                DatePicker.DateTime = DateTime.ParseExact(text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                Dismiss();
                listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth);
            };
        }

        public Android.Widget.DatePicker DatePicker { get; }
    }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;
        internal Context Context;
        /// <summary>
        /// The requestCode and flags are ignored, so each call creates a separate object. On
        /// Android, an equal intent with the same request code yields the same pending intent, and
        /// flags such as UpdateCurrent change that existing one.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent, Context = context };
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId, Title, Text;
        internal PendingIntent ContentIntent;
        internal bool AutoCancel;
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) => Device.Current.NotificationChannels[channel.Id] = channel;
        public void Notify(int id, Notification notification) => Device.Current.Notify(id, notification);
        public void Cancel(int id) => Device.Current.CancelNotification(id);
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        /// <summary>
        /// The dictionary is never exposed and the class has no put or get methods, unlike
        /// Android's Bundle.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
    }

    public enum BuildVersionCodes { JellyBean = 16, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports Q, whereas Android reports the API level of the device it runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
        public static string Model => "Stand-in device";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
        }
    }

    /// <summary>The framework's own resources that the app names.</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public static class Id
        {
            public const int Text1 = 16908308;
            public const int Content = 16908290;
        }
    }
}
