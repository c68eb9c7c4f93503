// Stands in for AndroidX AppCompat and Core (AppCompatActivity, ActionBar, Toolbar, SearchView, ContextCompat, DrawableCompat, CardView).
using System.Xml.Linq;
using Android.Content;
using Android.Stubs;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        ActionBar actionBar;

        /// <summary>The action bar: the theme's own, or the toolbar set with SetSupportActionBar.</summary>
        public ActionBar SupportActionBar => actionBar ??= new ActionBar(this, null);

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            actionBar = new ActionBar(this, toolbar);
            if (toolbar != null)
                toolbar.Title = Title;
        }

        internal override void OnTitleChanged(string value)
        {
            if (actionBar?.Toolbar != null)
                actionBar.Toolbar.Title = value;
        }

        public override bool HasUpButton => actionBar?.DisplayHomeAsUp ?? false;
    }

    public partial class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Android.App.Activity activity, AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }
        internal bool DisplayHomeAsUp { get; private set; }

        public float Elevation { get; set; } = 8;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;
        /// <summary>
        /// Does nothing in this stub, unlike AppCompat, where it sets the drawable shown as the Up
        /// button.
        /// </summary>
        public void SetHomeAsUpIndicator(int resId) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public partial class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public string Title { get; set; }

        internal override void ApplyAttributes(XElement element)
        {
            base.ApplyAttributes(element);
            Title = ResourceTable.Text(LayoutInflater.Attr(element, "title"));
        }

        internal override string Describe() => Title == null ? null : Quote(Title);
    }

    /// <summary>A search box: typing changes its query, and the search key submits it.</summary>
    public partial class SearchView : LinearLayout
    {
        IOnQueryTextListener listener;

        public SearchView(Context context) : base(context) { }

        public string Query { get; private set; } = "";
        public string QueryHint { get; set; }

        /// <summary>
        /// Does nothing in this stub, unlike AppCompat, where passing false shows the search box
        /// expanded instead of as an icon; BarcodeInput's call has no effect here.
        /// </summary>
        public void SetIconifiedByDefault(bool iconified) { }
        public void SetOnQueryTextListener(IOnQueryTextListener listener) => this.listener = listener;

        /// <summary>A tap puts the focus in the search box, where a keyboard-wedge scanner then types.</summary>
        public override bool PerformClick()
        {
            RequestFocus();
            return base.PerformClick();
        }

        /// <summary>Sets the query text (telling the listener) and, when asked, submits it.</summary>
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            listener?.OnQueryTextChange(Query);
            if (submit)
                Submit();
        }

        /// <summary>The search key: the listener gets the query; like Android, a blank query is not submitted.</summary>
        public void Submit()
        {
            if (!string.IsNullOrWhiteSpace(Query))
                listener?.OnQueryTextSubmit(Query);
        }

        internal override void ApplyAttributes(XElement element)
        {
            base.ApplyAttributes(element);
            QueryHint = ResourceTable.Text(LayoutInflater.Attr(element, "queryHint"));
        }

        internal override string Describe() => "query=" + Quote(Query) + (QueryHint != null ? " hint=" + Quote(QueryHint) : "");

        public interface IOnQueryTextListener
        {
            bool OnQueryTextChange(string newText);
            bool OnQueryTextSubmit(string query);
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public partial class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
    }
}

namespace AndroidX.Core.Content
{
    public static partial class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.GetColor(id).ToArgb();
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public static partial class DrawableCompat
    {
        public static global::Android.Graphics.Drawables.Drawable Wrap(global::Android.Graphics.Drawables.Drawable drawable) => drawable;
        public static global::Android.Graphics.Drawables.Drawable Unwrap(global::Android.Graphics.Drawables.Drawable drawable) => drawable;
        public static void SetTint(global::Android.Graphics.Drawables.Drawable drawable, int tint) => drawable.SetTint(tint);
    }
}
