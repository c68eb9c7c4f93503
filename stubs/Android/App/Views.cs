// Stands in for Android.Views (View, ViewGroup, LayoutInflater, KeyEvent): the view tree that layouts inflate into.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Stubs;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum Keycode
    {
        Enter = 66,
        NumpadEnter = 160,
    }

    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        IOnClickListener clickListener;
        EventHandler click;
        IOnKeyListener keyListener;
        ViewStates visibility;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public ViewGroup Parent { get; internal set; }
        public bool Enabled { get; set; } = true;
        public float Elevation { get; set; }

        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                visibility = value;
                if (value != ViewStates.Visible && Device.Current.Focus is View focus && (focus == this || focus.IsDescendantOf(this)))
                    Device.Current.Focus = null;
            }
        }

        public View RootView => Parent == null ? this : Parent.RootView;

        /// <summary>Visible itself and in every parent.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
        public bool IsFocused => Device.Current.Focus == this;

        internal bool IsDescendantOf(View ancestor)
        {
            for (var p = Parent; p != null; p = p.Parent)
                if (p == ancestor)
                    return true;
            return false;
        }

        // Xamarin keeps one listener: the Click event and SetOnClickListener replace each other.
        public event EventHandler Click
        {
            add { clickListener = null; click += value; }
            remove { click -= value; }
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            click = null;
            clickListener = l;
        }

        public bool HasOnClickListeners => clickListener != null || click != null;

        /// <summary>Calls the click listener, as a tap does; false when there is none.</summary>
        public virtual bool PerformClick()
        {
            if (clickListener != null)
            {
                clickListener.OnClick(this);
                return true;
            }
            if (click != null)
            {
                click(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        public void SetOnKeyListener(IOnKeyListener l)
        {
            keyListener = l;
        }

        /// <summary>Gives a key to the key listener; true when it was consumed.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e) => keyListener != null && keyListener.OnKey(this, e.KeyCode, e);

        public string BackgroundName { get; private set; }

        public void SetBackgroundResource(int resid)
        {
            // Only the resource name is kept, and no drawable is loaded. An unknown id gives a
            // null name here, while Android throws Resources.NotFoundException for an invalid
            // nonzero id.
            BackgroundName = ResourceTable.NameOf(resid);
        }

        public bool RequestFocus()
        {
            if (!IsShown)
                return false;
            // Android also returns false for a view that is not focusable. Here any shown view
            // takes the focus.
            Device.Current.Focus = this;
            return true;
        }

        public void ClearFocus()
        {
            if (Device.Current.Focus == this)
                Device.Current.Focus = null;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        /// <summary>Every view in this tree, depth first, this one first.</summary>
        public virtual IEnumerable<View> Descendants()
        {
            yield return this;
        }

        /// <summary>Applies the layout XML attributes that this stand-in keeps.</summary>
        internal virtual void ApplyAttributes(XElement element)
        {
            string id = LayoutInflater.Attr(element, "id");
            if (id != null)
                Id = ResourceTable.IdOfReference(id, create: true);
            switch (LayoutInflater.Attr(element, "visibility"))
            {
                case "gone": Visibility = ViewStates.Gone; break;
                case "invisible": Visibility = ViewStates.Invisible; break;
            }
            if (LayoutInflater.Attr(element, "enabled") == "false")
                Enabled = false;
            var background = LayoutInflater.Attr(element, "background");
            if (background != null && background.StartsWith("@"))
                BackgroundName = background.Substring(background.IndexOf('/') + 1);
        }

        /// <summary>Lays out lists whose data changed; true when any did.</summary>
        internal virtual bool LayoutDirty() => false;

        // ---- what the host's screen command prints ----
        internal string IdName => Id == NoId ? null : ResourceTable.NameOf(Id);

        /// <summary>What this view shows beyond its type and id (its text, state…).</summary>
        internal virtual string Describe() => null;

        internal virtual void Render(StringBuilder text, int indent)
        {
            if (Visibility != ViewStates.Visible)
                return;
            string detail = Describe();
            bool print = IdName != null || !string.IsNullOrEmpty(detail) || HasOnClickListeners;
            if (print)
            {
                text.Append(' ', indent * 2).Append(GetType().Name);
                if (IdName != null)
                    text.Append(" #").Append(IdName);
                if (!string.IsNullOrEmpty(detail))
                    text.Append(' ').Append(detail);
                if (BackgroundName != null && !BackgroundName.StartsWith("#") && this is not ViewGroup)
                    text.Append(" [").Append(BackgroundName).Append(']');
                if (!Enabled)
                    text.Append(" (disabled)");
                if (IsFocused)
                    text.Append(" (focused)");
                text.Append('\n');
            }
            RenderChildren(text, print ? indent + 1 : indent);
        }

        internal virtual void RenderChildren(StringBuilder text, int indent) { }

        /// <summary>The visible texts of this tree on one line (a list row).</summary>
        internal string Summary()
        {
            var parts = new List<string>();
            foreach (var view in Descendants())
            {
                if (!view.IsShownWithin(this))
                    continue;
                var detail = view.Describe();
                if (!string.IsNullOrEmpty(detail))
                    parts.Add(detail);
                else if (view.BackgroundName != null && !view.BackgroundName.StartsWith("#") && view is not ViewGroup)
                    parts.Add("[" + view.BackgroundName + "]");
            }
            return string.Join(" | ", parts);
        }

        internal bool IsShownWithin(View root)
        {
            for (var v = this; v != null; v = v.Parent)
            {
                if (v.Visibility != ViewStates.Visible)
                    return false;
                if (v == root)
                    return true;
            }
            return true;
        }

        internal static string Quote(string s) => s == null ? "\"\"" : "\"" + s.Replace("\n", "\\n") + "\"";

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnKeyListener
        {
            bool OnKey(View v, Keycode keyCode, KeyEvent e);
        }
    }

    public partial class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            // Android throws IllegalStateException when the child already has a parent. This stub
            // instead moves the child, taking it out of its old parent first.
            child.Parent?.RemoveView(child);
            // Android throws IndexOutOfBoundsException for an index past the child count. Here
            // such an index, like any negative one, appends the child at the end.
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
            child.Parent = this;
        }

        public virtual void RemoveView(View child)
        {
            if (children.Remove(child))
                child.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children.ToList())
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public override IEnumerable<View> Descendants()
        {
            yield return this;
            foreach (var child in children.ToList())
                foreach (var view in child.Descendants())
                    yield return view;
        }

        internal override bool LayoutDirty()
        {
            bool any = false;
            foreach (var child in children.ToList())
                any |= child.LayoutDirty();
            return any;
        }

        internal override void RenderChildren(StringBuilder text, int indent)
        {
            foreach (var child in children.ToList())
                child.Render(text, indent);
        }
    }

    /// <summary>Makes stand-in views from the app's layout XML: each element name maps to the stand-in class of that name.</summary>
    public partial class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = ResourceTable.LoadXml("layout", resource);
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(root, element);
                return root;
            }
            var view = Create(element);
            // When root is given but attachToRoot is false, root is ignored here. Android uses it
            // to make layout params for the returned view.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        /// <summary>The value of an android: (or app:) attribute by its local name.</summary>
        internal static string Attr(XElement element, string name)
        {
            return (string)element.Attribute(AndroidNs + name)
                ?? (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && a.Name.Namespace != XNamespace.None);
        }

        View Create(XElement element)
        {
            if (element.Name.LocalName == "include")
            {
                // Android's include tag can also override the included root's visibility and
                // layout_* attributes. This stub copies over only the id.
                var included = Inflate(ResourceTable.IdOfReference((string)element.Attribute("layout")), null, false);
                var id = Attr(element, "id");
                if (id != null)
                    included.Id = ResourceTable.IdOfReference(id, create: true);
                return included;
            }
            var type = ViewType(element.Name.LocalName, element.HasElements);
            var view = (View)Activator.CreateInstance(type, Context);
            view.ApplyAttributes(element);
            if (view is ViewGroup group)
                AddChildren(group, element);
            return view;
        }

        void AddChildren(ViewGroup group, XElement element)
        {
            // Android's requestFocus element makes its parent view request focus. Here the element
            // is only skipped, so no view takes focus from it.
            foreach (var child in element.Elements())
                if (child.Name.LocalName != "requestFocus")
                    group.AddView(Create(child));
        }

        /// <summary>The stand-in class for a layout element: by full name, then by its last name segment.</summary>
        static Type ViewType(string elementName, bool hasChildren)
        {
            lock (typeCache)
            {
                if (typeCache.TryGetValue(elementName, out var cached))
                    return cached;
                var candidates = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(new[] { typeof(Context) }) != null)
                    .ToList();
                string segment = elementName.Substring(elementName.LastIndexOf('.') + 1);
                string fullName = elementName.StartsWith("com.") ? elementName.Substring(4) : elementName;
                var type = elementName.Contains('.')
                    ? candidates.FirstOrDefault(t => string.Equals(t.FullName, fullName, StringComparison.OrdinalIgnoreCase))
                    : candidates.FirstOrDefault(t => t.Name == segment && (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views"));
                type ??= candidates.FirstOrDefault(t => t.Name == segment);
                // Android throws InflateException for an element whose class cannot be found. This
                // stub guesses a class from the end of the name instead, falling back to
                // LinearLayout or View.
                type ??= segment.EndsWith("EditText") ? typeof(Android.Widget.EditText)
                    : segment.EndsWith("Button") ? typeof(Android.Widget.Button)
                    : segment.EndsWith("TextView") ? typeof(Android.Widget.TextView)
                    : segment.EndsWith("ImageView") ? typeof(Android.Widget.ImageView)
                    : hasChildren || segment.EndsWith("Layout") || segment.EndsWith("View") && segment != "View" ? typeof(Android.Widget.LinearLayout)
                    : typeof(View);
                typeCache[elementName] = type;
                return type;
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Done = 6,
    }
}
