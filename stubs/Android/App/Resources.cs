// Stands in for Android's resource system (Android.Content.Res.Resources, Android.Resource, Color, Drawable): reads the app's values, layout and menu XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Stubs;

namespace Android
{
    /// <summary>The framework's own resource ids that apps use (android.R).</summary>
    public partial class Resource
    {
        public partial class Id
        {
            public const int Home = 0x0102002c;
            public const int Content = 0x01020002;
            public const int Message = 0x0102000b;
            public const int Title = 0x01020016;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
        }
    }
}

namespace Android.Stubs
{
    /// <summary>Maps the app's resource ids (its generated Resource class) to names and reads the resource files.</summary>
    public static partial class ResourceTable
    {
        static readonly object gate = new object();
        static Dictionary<int, (string Kind, string Name)> byId;
        static Dictionary<(string, string), int> byName;
        static Dictionary<(string, string), XElement> values;
        static int nextSynthetic = 0x7f7f0000;

        public static string ResDir { get; private set; }
        public static string PackageName { get; set; } = "presentation";

        /// <summary>Reads ids from the generated resource class (nested classes Layout, Id, String, …) and files from resDir.</summary>
        public static void Load(Type resourceClass, string resDir)
        {
            lock (gate)
            {
                byId = new Dictionary<int, (string, string)>();
                byName = new Dictionary<(string, string), int>();
                values = null;
                ResDir = resDir;
                Add("android:id", "home", Android.Resource.Id.Home);
                Add("android:id", "content", Android.Resource.Id.Content);
                Add("android:id", "message", Android.Resource.Id.Message);
                Add("android:id", "title", Android.Resource.Id.Title);
                Add("android:id", "button1", Android.Resource.Id.Button1);
                Add("android:id", "button2", Android.Resource.Id.Button2);
                Add("android:id", "button3", Android.Resource.Id.Button3);
                if (resourceClass == null)
                    return;
                foreach (var nested in resourceClass.GetNestedTypes())
                {
                    string kind = nested.Name.ToLowerInvariant();
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                        if (field.FieldType == typeof(int))
                            Add(kind, field.Name, (int)field.GetValue(null));
                }
            }
        }

        static void Add(string kind, string name, int id)
        {
            byId.TryAdd(id, (kind, name));
            // Ids are matched by exact name first ("MoreButton" and "moreButton" differ), then without case.
            byName.TryAdd((kind, name), id);
            byName.TryAdd((kind, name.ToLowerInvariant()), id);
        }

        static void EnsureLoaded()
        {
            if (byId != null)
                return;
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a != typeof(ResourceTable).Assembly)
                .Select(a => a.GetType(a.GetName().Name + ".Resource", false))
                .FirstOrDefault(t => t?.GetNestedType("Layout") != null);
            Load(type, Path.Combine(AppContext.BaseDirectory, "Resources"));
        }

        public static string NameOf(int id)
        {
            EnsureLoaded();
            lock (gate)
                return byId.TryGetValue(id, out var entry) ? entry.Name : null;
        }

        /// <summary>The id of a named resource; ids a layout declares but the class lacks get a new one.</summary>
        public static int IdOf(string kind, string name, bool create = false)
        {
            EnsureLoaded();
            lock (gate)
            {
                if (byName.TryGetValue((kind, name), out int id) || byName.TryGetValue((kind, name.ToLowerInvariant()), out id))
                    return id;
                if (!create)
                    return 0;
                // Android's build gives every declared id a fixed value. Here an id first met in a
                // layout takes the next number counting up from 0x7f7f0000, so its value depends
                // on the order in which layouts are inflated.
                id = nextSynthetic++;
                Add(kind, name, id);
                return id;
            }
        }

        /// <summary>Resolves "@kind/name" (or "@+id/name") to an id; 0 when it is no reference.</summary>
        public static int IdOfReference(string reference, bool create = false)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@')
                return 0;
            var parts = reference.TrimStart('@', '+').Split('/');
            if (parts.Length != 2)
                return 0;
            // Framework names ("@android:id/…") are kept apart from the app's own.
            return IdOf(parts[0], parts[1], create || parts[0].StartsWith("android:"));
        }

        /// <summary>The file of a layout, menu or drawable resource, matching its name without regard to case.</summary>
        public static string FindFile(string folder, int id)
        {
            string name = NameOf(id) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            EnsureLoaded();
            // Only the folder of exactly this name is searched; configuration-qualified folders
            // such as layout-land, which Android chooses from by the device's configuration, are
            // never read here.
            var dir = Path.Combine(ResDir ?? "", folder);
            if (Directory.Exists(dir))
            {
                var file = Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
                if (file != null)
                    return file;
            }
            throw new Android.Content.Res.Resources.NotFoundException("No " + folder + " file for " + name + " in " + dir);
        }

        public static XElement LoadXml(string folder, int id) => XDocument.Load(FindFile(folder, id)).Root;

        /// <summary>A value (string, color, dimen…) from the values folder.</summary>
        public static XElement Value(string kind, string name)
        {
            EnsureLoaded();
            lock (gate)
            {
                if (values == null)
                {
                    values = new Dictionary<(string, string), XElement>();
                    // Only the unqualified values folder is read. Android would also choose among
                    // qualified folders such as values-fr by locale or other configuration.
                    var dir = Path.Combine(ResDir ?? "", "values");
                    if (Directory.Exists(dir))
                        foreach (var file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f))
                            foreach (var element in XDocument.Load(file).Root.Elements())
                            {
                                string elementKind = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                                string elementName = (string)element.Attribute("name");
                                if (elementKind != null && elementName != null)
                                    values[(elementKind, elementName.ToLowerInvariant())] = element;
                            }
                }
                return values.TryGetValue((kind, name.ToLowerInvariant()), out var value) ? value : null;
            }
        }

        /// <summary>The text of an attribute value: literal, or "@string/name" looked up.</summary>
        public static string Text(string value)
        {
            if (value == null)
                return null;
            if (value.StartsWith("@string/"))
            {
                var element = Value("string", value.Substring(8));
                return element == null ? value : StringValue(element);
            }
            if (value.StartsWith("@"))
                return value;
            return Unescape(value, false);
        }

        public static string StringValue(XElement element)
        {
            return Unescape(string.Concat(element.Nodes().Select(n => n is XElement e ? e.Value : n.ToString())), true);
        }

        /// <summary>Android's string rules: quotes keep spaces, otherwise spaces collapse; backslash escapes.</summary>
        static string Unescape(string raw, bool collapse)
        {
            raw = System.Net.WebUtility.HtmlDecode(raw);
            bool quoted = raw.Length >= 2 && raw[0] == '"' && raw[raw.Length - 1] == '"';
            if (quoted)
                raw = raw.Substring(1, raw.Length - 2);
            else if (collapse)
                raw = Regex.Replace(raw, @"\s+", " ").Trim();
            var text = new StringBuilder();
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c == '\\' && i + 1 < raw.Length)
                {
                    char n = raw[++i];
                    text.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
                }
                else
                    text.Append(c);
            }
            return text.ToString();
        }

        static readonly Dictionary<string, int> frameworkColors = new Dictionary<string, int>
        {
            ["white"] = unchecked((int)0xFFFFFFFF),
            ["black"] = unchecked((int)0xFF000000),
            ["transparent"] = 0,
            ["darker_gray"] = unchecked((int)0xFFAAAAAA),
        };

        /// <summary>A color value: "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" or a reference to another color.</summary>
        public static int ParseColor(string value)
        {
            value = value.Trim();
            if (value.StartsWith("@android:color/") && frameworkColors.TryGetValue(value.Substring(15), out int framework))
                return framework;
            if (value.StartsWith("@color/"))
            {
                var element = Value("color", value.Substring(7)) ?? throw new Android.Content.Res.Resources.NotFoundException(value);
                return ParseColor(element.Value);
            }
            string hex = value.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6)
                hex = "FF" + hex;
            return unchecked((int)uint.Parse(hex, NumberStyles.HexNumber));
        }
    }
}

namespace Android.Content.Res
{
    public partial class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int defaultColor)
        {
            DefaultColor = defaultColor;
        }

        public int DefaultColor { get; }
    }

    /// <summary>The app's resources: strings, colours and drawables by id.</summary>
    public partial class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        XElement Value(string kind, int id)
        {
            string name = ResourceTable.NameOf(id);
            var element = name == null ? null : ResourceTable.Value(kind, name);
            return element ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x") + " (" + kind + "/" + name + ")");
        }

        public string GetString(int id) => ResourceTable.StringValue(Value("string", id));

        public Color GetColor(int id) => new Color(ResourceTable.ParseColor(Value("color", id).Value));

        /// <summary>
        /// Android reads a color state list, such as a selector file in res/color with a color for
        /// each state. This stub only looks up a plain color value and makes it the default color
        /// of a list that has no states.
        /// </summary>
        public ColorStateList GetColorStateList(int id) => new ColorStateList(GetColor(id).ToArgb());
    }
}

namespace Android.Graphics
{
    /// <summary>A colour as Android keeps it: one ARGB int.</summary>
    public partial struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public int ToArgb() => argb;

        public static implicit operator int(Color color) => color.argb;

        public override string ToString() => "#" + argb.ToString("X8");
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>An image; nothing is drawn here.</summary>
    public partial class Drawable : Java.Lang.Object
    {
        public void SetTint(int tintColor) { }
    }
}
