// Stand-in for Android.Views and Android.Text of Xamarin.Android: a view tree that keeps its state
// and raises the events the app listens to; the device inflates it from layout XML and prints it.
using System;
using System.Collections.Generic;
using Android.Content;
using StandIn;
using Android.Runtime;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Register("android/view/View")]
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; } = true;
        public ViewGroup Parent { get; internal set; }

        public event EventHandler Click;

        public virtual bool PerformClick()
        {
            if (Click == null) return false;
            Click.Invoke(this, EventArgs.Empty);
            return true;
        }


        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => id != 0 && Id == id ? this : null;

        /// <summary>Children the device walks when it prints or searches the screen.</summary>
        public virtual IEnumerable<View> DeviceChildren => Array.Empty<View>();

        public IList<View> Touchables
        {
            get
            {
                var found = new List<View>();
                // Android's ViewGroup only collects touchables from visible children and skips
                // disabled views, while here Visibility and Enabled are ignored.
                if (Clickable && !(this is ViewGroup)) found.Add(this);
                foreach (var child in DeviceChildren) found.AddRange(child.Touchables);
                return found;
            }
        }

        public bool Post(Action action) { Device.Current.Post(action); return true; }
    }

    [Register("android/view/ViewGroup")]
    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        public virtual void AddView(View child)
        {
            child.Parent?.RemoveView(child);
            children.Add(child);
            child.Parent = this;
        }
        public void RemoveView(View child) { children.Remove(child); child.Parent = null; }
        public void RemoveAllViews() { foreach (var child in children) child.Parent = null; children.Clear(); }
        public override IEnumerable<View> DeviceChildren => children.ToArray();

        internal override View Find(int id)
        {
            var self = base.Find(id);
            if (self != null) return self;
            foreach (var child in DeviceChildren)
            {
                var found = child.Find(id);
                if (found != null) return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;
        public LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Device.Current.Inflate(context, resource);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here, where Android resizes the window.
        /// </summary>
        public void SetLayout(int width, int height) { }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public IEnumerable<char> Text { get; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    /// <summary>Writes to the device log.</summary>
    public static class Log
    {
        public static int Debug(string tag, string message) { Device.Current?.Log("D/" + tag + ": " + message); return 0; }
        public static int Info(string tag, string message) { Device.Current?.Log("I/" + tag + ": " + message); return 0; }
        public static int Error(string tag, string message) { Device.Current?.Log("E/" + tag + ": " + message); return 0; }
    }

    [Flags]
    public enum Base64Flags { Default = 0, NoPadding = 1, NoWrap = 2 }

    public static class Base64
    {
        /// <summary>
        /// Both flags arguments are ignored: Android's Default wraps the encoded text with line
        /// breaks, and NoPadding drops the trailing '=', neither of which happens here.
        /// </summary>
        public static string EncodeToString(byte[] input, Base64Flags flags) => Convert.ToBase64String(input);
        public static byte[] Decode(string input, Base64Flags flags) => Convert.FromBase64String(input);
    }
}
