// Stands in for Google.Android.Material widgets (TextInputLayout, TextInputEditText, ChipGroup, TabLayout).
using System;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Stubs;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.TextField
{
    /// <summary>A labelled box around an EditText, with hint and helper text.</summary>
    public partial class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }

        public string Hint { get; set; }
        public string HelperText { get; set; }
        public bool HelperTextEnabled { get; set; }
        public string PlaceholderText { get; set; }
        public int? HelperTextColor { get; private set; }

        public EditText EditText => Descendants().OfType<EditText>().FirstOrDefault();

        /// <summary>
        /// Only the list's default color is kept, whereas TextInputLayout keeps the whole
        /// ColorStateList and picks a color by state.
        /// </summary>
        public void SetHelperTextColor(ColorStateList textColors) => HelperTextColor = textColors?.DefaultColor;

        internal override void ApplyAttributes(XElement element)
        {
            base.ApplyAttributes(element);
            Hint = ResourceTable.Text(LayoutInflater.Attr(element, "hint"));
            HelperText = ResourceTable.Text(LayoutInflater.Attr(element, "helperText"));
            HelperTextEnabled = HelperText != null || LayoutInflater.Attr(element, "helperTextEnabled") == "true";
            PlaceholderText = ResourceTable.Text(LayoutInflater.Attr(element, "placeholderText"));
        }

        internal override string Describe()
        {
            string text = "";
            if (Hint != null)
                text += "hint=" + Quote(Hint);
            if (HelperTextEnabled && HelperText != null)
                text += " helper=" + Quote(HelperText) + (HelperTextColor is int color ? "(#" + color.ToString("X8") + ")" : "");
            if (PlaceholderText != null && string.IsNullOrEmpty(EditText?.Text))
                text += " placeholder=" + Quote(PlaceholderText);
            return text.Trim();
        }
    }

    public partial class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.Chip
{
    public partial class ChipGroup : LinearLayout
    {
        public ChipGroup(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>A row of tabs; set up with a pager, a tab touch shows that page.</summary>
    public partial class TabLayout : LinearLayout
    {
        public const int ModeScrollable = 0;
        public const int GravityCenter = 1;

        AndroidX.ViewPager.Widget.ViewPager pager;

        public TabLayout(Context context) : base(context) { }

        public int TabMode { get; set; }
        public int TabGravity { get; set; }
        /// <summary>
        /// Gives 0 when no pager is set or there are no tabs, whereas TabLayout returns -1 when no
        /// tab is selected.
        /// </summary>
        public int SelectedTabPosition => pager?.CurrentItem ?? 0;

        /// <summary>
        /// Empty in this stub, so the colors are dropped, whereas TabLayout applies them to its
        /// tabs' text.
        /// </summary>
        public void SetTabTextColors(int normalColor, int selectedColor) { }

        public void SetupWithViewPager(AndroidX.ViewPager.Widget.ViewPager viewPager)
        {
            pager = viewPager;
            RemoveAllViews();
            var adapter = viewPager?.Adapter;
            if (adapter == null)
                return;
            for (int i = 0; i < adapter.Count; i++)
            {
                int position = i;
                var tab = new TabView(Context, this, position) { Text = adapter.GetPageTitle(i) ?? "" };
                tab.Click += (sender, e) => pager.CurrentItem = position;
                AddView(tab);
            }
        }

        sealed class TabView : TextView
        {
            readonly TabLayout tabs;
            readonly int position;

            public TabView(Context context, TabLayout tabs, int position) : base(context)
            {
                this.tabs = tabs;
                this.position = position;
            }

            internal override string Describe() => Quote(Text) + (tabs.SelectedTabPosition == position ? " (selected)" : "");
        }
    }
}
