// Stand-in for Android.Widget of Xamarin.Android: widgets that keep text, state and adapters and
// raise the events the app listens to.
using System;
using System.Collections.Generic;
using Android.Content;
using StandIn;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    [Register("android/widget/TextView")]
    public class TextView : View
    {
        private string text = "";
        public TextView(Context context) : base(context) { }
        public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

        public virtual string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text));
            }
        }
        public string Hint { get; set; }
        public virtual string Error { get; set; }
        public Android.Graphics.Color TextColor { get; private set; }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public void SetTextColor(Android.Graphics.Color color) { TextColor = color; }
    }

    [Register("android/widget/EditText")]
    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        /// <summary>As on Android, a change of text clears the error, unless the change set a new one.</summary>
        public override string Text
        {
            get => base.Text;
            set
            {
                var error = Error;
                base.Text = value;
                if (Error == error) Error = null;
            }
        }
        /// <summary>
        /// Does nothing here, where Android moves the cursor and throws for an index past the end
        /// of the text.
        /// </summary>
        public void SetSelection(int index) { }
    }

    [Register("android/widget/AutoCompleteTextView")]
    public class AutoCompleteTextView : EditText, IFilterListener, IDeviceList
    {
        private bool blockFiltering;

        /// <summary>As on Android, every change of the text filters the adapter again.</summary>
        public AutoCompleteTextView(Context context) : base(context)
        {
            // Android starts filtering only once the text reaches the threshold, two characters by
            // default, while here every change filters, even one to empty text, which resets the
            // list to all items.
            TextChanged += (s, e) => { if (!blockFiltering) (Adapter as IFilterable)?.Filter.InvokeFilter(Text, this); };
        }
        public IListAdapter Adapter { get; set; }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
        IAdapter IDeviceList.DeviceAdapter => Adapter;
        public List<View> RenderedItems { get; } = new List<View>();

        /// <summary>Picking a suggestion fills the text and raises ItemClick, as the drop-down does.</summary>
        public void DeviceSelect(int position)
        {
            var list = new ListView(Context) { Adapter = Adapter };
            blockFiltering = true;
            Text = ((Adapter as ArrayAdapter)?.GetItem(position))?.ToString();
            blockFiltering = false;
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(list, null, position, position));
        }
    }

    /// <summary>A view whose items the device renders through an adapter and can select.</summary>
    public interface IDeviceList
    {
        IAdapter DeviceAdapter { get; }
        List<View> RenderedItems { get; }
        void DeviceSelect(int position);
    }

    [Register("android/widget/Button")]
    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    [Register("android/widget/CompoundButton")]
    public class CompoundButton : Button
    {
        private bool isChecked;
        public CompoundButton(Context context) : base(context) { }
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    [Register("android/widget/ImageView")]
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

        /// <summary>What the view shows, for the device's screen: a bitmap, a resource or a URL.</summary>
        public string ImageDescription { get; set; }
        public Android.Graphics.Bitmap Bitmap { get; private set; }

        public void SetImageBitmap(Android.Graphics.Bitmap bitmap)
        {
            Bitmap = bitmap;
            ImageDescription = bitmap == null ? null : "bitmap " + bitmap.Width + "x" + bitmap.Height;
        }
        public void SetImageResource(int resId) { Bitmap = null; ImageDescription = "resource " + Device.Current.ResourceTable.NameOf(resId); }
        public void SetColorFilter(Android.Graphics.Color color) { ColorFilter = color; }
        public Android.Graphics.Color? ColorFilter { get; private set; }
    }

    [Register("android/widget/ImageButton")]
    public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }

    [Register("android/widget/ProgressBar")]
    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        /// <summary>
        /// Android clamps Progress to the range from zero to Max, while this stub stores any value
        /// as given.
        /// </summary>
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
    }

    [Register("android/widget/RatingBar")]
    public class RatingBar : ProgressBar
    {
        public RatingBar(Context context) : base(context) { }
        public float Rating { get; set; }
    }

    [Register("android/widget/FrameLayout")]
    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }

    [Register("android/widget/LinearLayout")]
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    [Register("android/widget/RelativeLayout")]
    public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }

    [Register("android/widget/ScrollView")]
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    [Register("android/widget/DatePicker")]
    public class DatePicker : FrameLayout
    {
        /// <summary>The header with the year, as the picker's first touchable.</summary>
        public DatePicker(Context context) : base(context) { AddView(new TextView(context)); }
        public DateTime DateTime { get; set; } = DateTime.Today;
        public int Year => DateTime.Year;
        public int Month => DateTime.Month - 1;
        public int DayOfMonth => DateTime.Day;
    }

    public interface IAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public event EventHandler DataSetChanged;
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// Android tells observers of an invalidated data set apart from a changed one, while here
        /// both raise the same DataSetChanged event.
        /// </summary>
        public virtual void NotifyDataSetInvalidated() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter : BaseAdapter, IFilterable
    {
        private readonly Context context;
        private readonly int resource;
        private readonly List<string> items;
        private List<string> shown;
        public ArrayAdapter(Context context, int resource, IList<string> items)
        {
            this.context = context;
            this.resource = resource;
            this.items = new List<string>(items);
        }

        public static ArrayAdapter CreateFromResource(Context context, int arrayId, int resource) =>
            new ArrayAdapter(context, resource, context.Resources.GetStringArray(arrayId));

        private List<string> Shown => shown ?? items;
        public override int Count => Shown.Count;
        public override long GetItemId(int position) => position;
        public Java.Lang.Object GetItem(int position) => Shown[position];
        /// <summary>
        /// The drop-down layout is ignored here, so drop-down items are inflated from the same
        /// resource as the closed view.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }
        public void Add(string item) { items.Add(item); shown = null; NotifyDataSetChanged(); }
        public void Clear() { items.Clear(); shown = null; NotifyDataSetChanged(); }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = Device.Current.Inflate(context, resource);
            var text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
            text.Text = Shown[position];
            return view;
        }

        /// <summary>Keeps the items that start with the typed text, as ArrayAdapter's filter does.</summary>
        public Filter Filter => new Filter(text =>
        {
            // Android's ArrayAdapter filter also keeps items in which any space-separated word
            // starts with the text, not only items that start with it as a whole.
            shown = string.IsNullOrEmpty(text) ? null : items.FindAll(i => i.StartsWith(text, StringComparison.OrdinalIgnoreCase));
            NotifyDataSetChanged();
        });
    }

    public interface IFilterable { Filter Filter { get; } }

    public class Filter : Java.Lang.Object
    {
        private readonly Action<string> apply;
        internal Filter(Action<string> apply) { this.apply = apply; }
        public void InvokeFilter(string constraint) => apply(constraint);
        /// <summary>
        /// Android filters on a worker thread and reports the count to the listener afterwards,
        /// while here the filter runs at once on the calling thread and the listener is never
        /// called.
        /// </summary>
        public void InvokeFilter(string constraint, IFilterListener listener) => apply(constraint);
    }

    public interface IFilterListener { }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        /// <summary>
        /// Items are turned into strings at construction, so GetItem returns the ToString text,
        /// where Android returns the T object itself.
        /// </summary>
        public ArrayAdapter(Context context, int resource, IList<T> items)
            : base(context, resource, new List<T>(items).ConvertAll(i => i?.ToString())) { }
    }

    public abstract class AdapterView : ViewGroup, IDeviceList
    {
        protected AdapterView(Context context) : base(context) { }

        public Java.Lang.Object GetItemAtPosition(int position) =>
            DeviceAdapter is ArrayAdapter array ? array.GetItem(position) : new Java.Lang.Integer(position);

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent; View = view; Position = position; Id = id;
            }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

        /// <summary>The adapter the device renders the items through.</summary>
        public abstract IAdapter DeviceAdapter { get; }
        /// <summary>Item views from the device's last rendering, searched by taps.</summary>
        public List<View> RenderedItems { get; } = new List<View>();
        public abstract void DeviceSelect(int position);
    }

    [Register("android/widget/ListView")]
    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public IListAdapter Adapter { get; set; }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public override IAdapter DeviceAdapter => Adapter;
        public override void DeviceSelect(int position)
        {
            View view = position < RenderedItems.Count ? RenderedItems[position] : null;
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, position));
        }
    }

    [Register("android/widget/Spinner")]
    public class Spinner : AdapterView
    {
        private int selected = -1;
        private ISpinnerAdapter adapter;
        public Spinner(Context context) : base(context) { }

        /// <summary>As on Android, the first item is selected, and reported, once the spinner has items.</summary>
        public ISpinnerAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                if (selected < 0 && value != null && value.Count > 0) DeviceSelect(0);
            }
        }
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public override IAdapter DeviceAdapter => Adapter;
        public int SelectedItemPosition => selected;
        public void SetSelection(int position) => DeviceSelect(position);
        public override void DeviceSelect(int position)
        {
            // Android only reports a selection when the position changes, while here every call
            // posts ItemSelected, even for the position already selected.
            selected = position;
            Device.Current.Post(() => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position)));
        }
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;
        private Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.Resources.GetString(resId));
        public void Show() => Device.Current.ShowToast(text);
    }

    public class RemoteViews : Java.Lang.Object
    {
        public RemoteViews(string packageName, int layoutId) { LayoutId = layoutId; }
        public int LayoutId { get; }
        public Dictionary<int, string> Texts { get; } = new Dictionary<int, string>();
        public void SetTextViewText(int viewId, string text) => Texts[viewId] = text;
        /// <summary>
        /// Does nothing here, where Android records the image to show in the remote view.
        /// </summary>
        public void SetImageViewResource(int viewId, int resId) { }
    }
}
