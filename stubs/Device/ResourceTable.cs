// Part of the stand-in device: the app's resources, read from the generated Resource class and
// the resource files copied next to the app's assembly, and layout inflation from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public class ResourceTable
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Dictionary<int, (string Kind, string Name)> byId = new Dictionary<int, (string, string)>();
        private readonly Dictionary<(string Kind, string Name), int> byName = new Dictionary<(string, string), int>();
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private readonly Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();
        private readonly Dictionary<(string Kind, string Name), string> aliases = new Dictionary<(string, string), string>();
        private readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>();
        private readonly string folder;

        public ResourceTable(Assembly app)
        {
            folder = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null)
                ?? throw new InvalidOperationException("The app has no generated Resource class");
            foreach (var kind in resource.GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int id = (int)field.GetValue(null);
                    byId[id] = (kind.Name, field.Name);
                    byName[(kind.Name, field.Name)] = id;
                }
            }
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "values"), "*.xml"))
            {
                var doc = XDocument.Load(file);
                foreach (var s in doc.Root.Elements("string"))
                    strings[(string)s.Attribute("name")] = Unescape(s.Value);
                foreach (var a in doc.Root.Elements().Where(e => e.Name.LocalName.EndsWith("array")))
                    arrays[(string)a.Attribute("name")] = a.Elements("item").Select(i => Unescape(i.Value)).ToArray();
                foreach (var alias in doc.Root.Elements("item").Where(i => i.Value.Trim().StartsWith("@")))
                    aliases[((string)alias.Attribute("type"), (string)alias.Attribute("name"))] = alias.Value.Trim().Split('/')[1];
            }
            foreach (var name in arrays.Keys.ToList()) arrays[name] = arrays[name].Select(Text).ToArray();
            foreach (var assembly in new[] { typeof(View).Assembly, app })
            {
                foreach (var type in assembly.GetTypes())
                {
                    var register = type.GetCustomAttribute<RegisterAttribute>(false);
                    if (register != null && typeof(View).IsAssignableFrom(type)) viewTypes[register.Name] = type;
                }
            }
        }

        private static string Unescape(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[^1] == '"') text = text.Substring(1, text.Length - 2);
            return text.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\@", "@").Replace("\\\\", "\\");
        }

        /// <summary>
        /// An ID with no entry gives null here. Android's getResourceEntryName throws
        /// Resources.NotFoundException instead.
        /// </summary>
        public string NameOf(int id) => byId.TryGetValue(id, out var entry) ? entry.Name : (id == Android.Resource.Id.Text1 ? "text1" : null);
        public int IdOf(string kind, string name) => byName.TryGetValue((kind, name), out var id) ? id : 0;

        public string GetString(int id)
        {
            if (!byId.TryGetValue(id, out var entry) || entry.Kind != "String")
                throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            return strings.TryGetValue(entry.Name, out var text) ? text : throw new Android.Content.Res.Resources.NotFoundException(entry.Name);
        }

        public string StringByName(string name) => strings.TryGetValue(name, out var text) ? text : null;

        public string[] GetStringArray(int id) =>
            byId.TryGetValue(id, out var entry) && arrays.TryGetValue(entry.Name, out var items) ? items
            : throw new Android.Content.Res.Resources.NotFoundException("Array resource ID #0x" + id.ToString("x"));

        public Stream OpenRaw(int id)
        {
            // An unknown ID or a missing file throws KeyNotFoundException or
            // InvalidOperationException here. Android's openRawResource throws
            // Resources.NotFoundException.
            var file = Directory.GetFiles(Path.Combine(folder, "raw")).First(f => Path.GetFileNameWithoutExtension(f) == FileName("raw", byId[id].Name));
            return File.OpenRead(file);
        }

        /// <summary>The file that holds a file resource, following an alias from values/.</summary>
        private string FileName(string kind, string name) => aliases.TryGetValue((kind, name), out var target) ? target : name;

        public View Inflate(Context context, int layoutId)
        {
            if (layoutId == Android.Resource.Layout.SimpleSpinnerItem || layoutId == Android.Resource.Layout.SimpleSpinnerDropDownItem
                || layoutId == Android.Resource.Layout.SimpleListItem1)
            {
                return new TextView(context) { Id = Android.Resource.Id.Text1 };
            }
            if (!byId.TryGetValue(layoutId, out var entry) || entry.Kind != "Layout")
                throw new Android.Content.Res.Resources.NotFoundException("Layout resource ID #0x" + layoutId.ToString("x"));
            var doc = XDocument.Load(Path.Combine(folder, "layout", FileName("layout", entry.Name) + ".xml"));
            return Build(context, doc.Root);
        }

        private View Build(Context context, XElement element)
        {
            string name = element.Name.LocalName;
            // Attributes on the include tag itself, such as android:id, are ignored here. Android
            // applies them to the root view of the included layout.
            if (name == "include")
            {
                var layout = ((string)element.Attribute("layout")).Split('/')[1];
                return Inflate(context, IdOf("Layout", layout));
            }
            var candidates = name.Contains('.') ? new[] { name.Replace('.', '/') }
                : new[] { "android/widget/" + name, "android/view/" + name, "android/webkit/" + name };
            var type = candidates.Select(c => viewTypes.TryGetValue(c, out var t) ? t : null).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("No view type for <" + name + ">");
            // Only id, text, hint, checked, visibility and enabled are read from the XML.
            // Android's inflater applies every attribute the view supports, including layout
            // parameters and styles.
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null) view.Id = IdOf("Id", id.Substring(id.IndexOf('/') + 1));
            if (view is TextView textView)
            {
                var text = Text((string)element.Attribute(AndroidNs + "text"));
                if (text != null) textView.Text = text;
                textView.Hint = Text((string)element.Attribute(AndroidNs + "hint"));
            }
            if (view is CompoundButton compound && (string)element.Attribute(AndroidNs + "checked") == "true") compound.Checked = true;
            if (view is Google.Android.Material.TextField.TextInputLayout inputLayout)
                inputLayout.Hint = Text((string)element.Attribute(AndroidNs + "hint"));
            switch ((string)element.Attribute(AndroidNs + "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if ((string)element.Attribute(AndroidNs + "enabled") == "false") view.Enabled = false;
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements()) group.AddView(Build(context, child));
            }
            return view;
        }

        private string Text(string value)
        {
            if (value == null) return null;
            // Only @string/ references are resolved, and any other @ reference is kept as literal
            // text. Android would resolve it to the referenced resource.
            if (value.StartsWith("@string/")) return StringByName(value.Substring(8));
            return value;
        }
    }
}
