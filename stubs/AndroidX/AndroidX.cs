// Stand-in for the AndroidX bindings (AppCompat, Core, Fragment, ViewPager, CoordinatorLayout) and
// Material components (TextInputLayout, Snackbar): they keep state and hand on to the device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using StandIn;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// The context argument is ignored, and the answer comes from the device's set of granted
        /// permissions.
        /// </summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => Device.Current.CheckPermission(permission);
    }
}

namespace AndroidX.Core.Text
{
    public static class HtmlCompat
    {
        public const int FromHtmlModeLegacy = 0;
        /// <summary>
        /// FromHtml ignores its flags and returns plain text, whereas AndroidX returns a Spanned
        /// that keeps bold, links and colours as spans.
        /// </summary>
        public const int FromHtmlOptionUseCssColors = 256;
        /// <summary>Drops the markup and decodes entities, as the text of the spanned result reads.</summary>
        public static Java.Lang.ICharSequence FromHtml(string source, int flags) =>
            new Java.Lang.String(System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(source ?? "", "<[^>]*>", "")));
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();
            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }
            /// <summary>
            /// The small icon, the vibration pattern and the alert-once flag are dropped here,
            /// whereas AndroidX stores them on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// AndroidX shows the RemoteViews as the notification's custom layout. This copies only
            /// the texts set on the views with id names title and message into the title and text,
            /// and keeps the earlier values when one is absent.
            /// </summary>
            public Builder SetContent(RemoteViews views)
            {
                var table = Device.Current.ResourceTable;
                notification.Title = views.Texts.TryGetValue(table.IdOf("Id", "title"), out var title) ? title : notification.Title;
                notification.Text = views.Texts.TryGetValue(table.IdOf("Id", "message"), out var message) ? message : notification.Text;
                return this;
            }
            public Notification Build() => notification;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        public AlertDialog(Context context) : base(context) { }

        public class Builder : AlertDialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context) { }
            protected override AlertDialog NewDialog(Context context) => new AlertDialog(context);
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    [Register("androidx/appcompat/widget/AppCompatAutoCompleteTextView")]
    public class AppCompatAutoCompleteTextView : AutoCompleteTextView
    {
        public AppCompatAutoCompleteTextView(Context context) : base(context) { }
    }

    [Register("androidx/appcompat/widget/AppCompatEditText")]
    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context) { }
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    [Register("androidx/coordinatorlayout/widget/CoordinatorLayout")]
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context) { }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        private FragmentManager supportFragmentManager;
        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentActivity host) { Host = host; }
        internal FragmentActivity Host { get; }
    }

    public class Fragment : Java.Lang.Object
    {
        private View view;
        public FragmentActivity Activity { get; private set; }
        public Context Context => Activity;
        public Android.Content.Res.Resources Resources => Activity.Resources;
        public View View => view;
        public FragmentManager FragmentManager => Activity?.SupportFragmentManager;
        public LayoutInflater LayoutInflater => new LayoutInflater(Activity);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
        public virtual void OnLowMemory() { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public void StartActivity(Intent intent) => Device.Current.StartActivity(Activity, intent, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(Activity, type));
        public void StartActivityForResult(Intent intent, int requestCode) =>
            Device.Current.StartActivity(Activity, intent, requestCode, (code, result, data) => OnActivityResult(code, (int)result, data));

        /// <summary>Creates the fragment's view under its host, as the fragment manager does.</summary>
        internal View Attach(FragmentActivity host, ViewGroup container)
        {
            // The fragment runs OnCreate through OnResume at once, whatever the host's state. A
            // second attach to the same host returns the old view without running the lifecycle
            // again. AndroidX moves a fragment through its lifecycle in step with its host.
            if (view != null && Activity == host) return view;
            Activity = host;
            OnCreate(null);
            view = OnCreateView(new LayoutInflater(host), container, null);
            if (view != null) OnViewCreated(view, null);
            OnStart();
            OnResume();
            return view;
        }

        /// <summary>
        /// The lifecycle stops at OnDestroy, and View and Activity stay set, whereas AndroidX also
        /// destroys the view and detaches the fragment.
        /// </summary>
        internal virtual void Detach()
        {
            if (Activity == null) return;
            OnPause();
            OnStop();
            OnDestroy();
        }
    }

    public class DialogFragment : Fragment
    {
        private AppCompat.App.AppCompatDialog dialog;
        public Dialog Dialog => dialog;
        public bool Cancelable { get; set; } = true;

        public virtual void Show(FragmentManager manager, string tag)
        {
            Device.Current.Post(() =>
            {
                dialog = new AppCompat.App.AppCompatDialog(manager.Host);
                dialog.CancelEvent += (s, e) => OnCancel(dialog);
                var content = Attach(manager.Host, null);
                dialog.ContentView = content;
                dialog.SetCancelable(Cancelable);
                dialog.Show();
            });
        }

        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void Dismiss()
        {
            dialog?.Dismiss();
            Detach();
        }
    }

    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private readonly FragmentManager manager;
        protected FragmentPagerAdapter(FragmentManager manager) { this.manager = manager; }
        public abstract Fragment GetItem(int position);
        /// <summary>
        /// Each page shown calls GetItem and attaches its fragment again, whereas AndroidX's
        /// FragmentPagerAdapter reuses a fragment it already finds in the manager.
        /// </summary>
        public override View PageView(int position) => GetItem(position).Attach(manager.Host, null);
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
        public virtual void NotifyDataSetChanged() { }
        /// <summary>The page's view, for the pager stand-in.</summary>
        public abstract View PageView(int position);
    }

    [Register("androidx/viewpager/widget/ViewPager")]
    public class ViewPager : ViewGroup, IDeviceDescribed
    {
        private PagerAdapter adapter;
        private int current;
        public ViewPager(Context context) : base(context) { }

        public PagerAdapter Adapter
        {
            get => adapter;
            set { adapter = value; ShowPage(0); }
        }

        public int CurrentItem
        {
            get => current;
            // The position is not clamped to the adapter's range, and the event fires even when
            // the page is unchanged. ViewPager clamps the position and fires the event only on a
            // change.
            set { ShowPage(value); PageSelected?.Invoke(this, new PageSelectedEventArgs(value)); }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        private void ShowPage(int position)
        {
            RemoveAllViews();
            current = position;
            if (adapter == null || adapter.Count == 0) return;
            var view = adapter.PageView(position);
            if (view != null) AddView(view);
        }

        public IEnumerable<string> Describe()
        {
            if (adapter == null) yield break;
            var titles = Enumerable.Range(0, adapter.Count).Select(i => (i == current ? "*" : "") + (adapter.GetPageTitle(i) ?? ("page " + i)));
            yield return "pages [" + string.Join(" | ", titles) + "]";
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }
}

namespace Google.Android.Material.TextField
{
    [Register("com/google/android/material/textfield/TextInputLayout")]
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
        public EditText EditText => DeviceChildren.OfType<EditText>().FirstOrDefault();
        public string Error { get; set; }
        public string Hint { get; set; }
    }

    [Register("com/google/android/material/textfield/TextInputEditText")]
    public class TextInputEditText : AndroidX.AppCompat.Widget.AppCompatEditText
    {
        public TextInputEditText(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthShort = -1;
        private readonly string text;
        private Snackbar(string text) { this.text = text; }
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);
        public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view.Context.Resources.GetString(resId));
        public Snackbar SetAction(string text, Action<View> action) => this;
        public void Show() => Device.Current.ShowMessage("snackbar: " + text);
    }
}
