// Stands in for Android menus (IMenu, IMenuItem, MenuInflater, PopupMenu): options and popup menus inflated from the app's menu XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Stubs;
using Android.Views;

namespace Android.Views
{
    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        bool IsEnabled { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool isChecked);
    }

    /// <summary>The menu kept behind IMenu.</summary>
    public partial class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public Menu(Context context) { }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The groupId and order arguments are dropped, so items keep the order they were added
            // in, whereas Android sorts menu items by their order value and records their group.
            var item = new MenuItem { ItemId = itemId, Title = title };
            Items.Add(item);
            return item;
        }

        /// <summary>The visible item whose id name or title is the given text.</summary>
        public IMenuItem Find(string idOrTitle)
        {
            return Items.FirstOrDefault(i => i.IsVisible && ResourceTable.NameOf(i.ItemId) == idOrTitle)
                ?? Items.FirstOrDefault(i => i.IsVisible && string.Equals(i.Title, idOrTitle, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The visible items as the host prints them.</summary>
        public string Describe()
        {
            return string.Join(" | ", Items.Where(i => i.IsVisible).Select(i =>
                (ResourceTable.NameOf(i.ItemId) ?? i.ItemId.ToString()) + " " + View.Quote(i.Title) + (i.IsEnabled ? "" : " (disabled)") + (i.IsChecked ? " (checked)" : "")));
        }
    }

    public partial class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem() { }

        public int ItemId { get; internal set; }
        public string Title { get; internal set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }

        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetChecked(bool isChecked) { IsChecked = isChecked; return this; }
    }

    public partial class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        /// <summary>Adds the items of the menu XML resource to the menu.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            AddItems(ResourceTable.LoadXml("menu", menuRes), menu, 0);
        }

        void AddItems(XElement element, IMenu menu, int groupId)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "group")
                {
                    // The group's own visible, enabled and checkableBehavior attributes are not
                    // read here, whereas Android's inflater applies them to the group's items.
                    AddItems(child, menu, ResourceTable.IdOfReference(LayoutInflater.Attr(child, "id"), create: true));
                    continue;
                }
                if (child.Name.LocalName != "item")
                    continue;
                // A menu element nested inside an item is never read, so no submenu is built,
                // unlike Android's inflater.
                int id = ResourceTable.IdOfReference(LayoutInflater.Attr(child, "id"), create: true);
                var item = menu.Add(groupId, id, 0, ResourceTable.Text(LayoutInflater.Attr(child, "title")) ?? "");
                if (LayoutInflater.Attr(child, "visible") == "false")
                    item.SetVisible(false);
                if (LayoutInflater.Attr(child, "enabled") == "false")
                    item.SetEnabled(false);
                if (LayoutInflater.Attr(child, "checked") == "true")
                    item.SetChecked(true);
            }
        }
    }
}

namespace Android.Widget
{
    /// <summary>A menu shown over an anchor view until an item is picked or it is dismissed.</summary>
    public partial class PopupMenu : Java.Lang.Object
    {
        IOnMenuItemClickListener listener;

        public PopupMenu(Context context, View anchor)
        {
            // The anchor is not kept, whereas Android positions the popup against it.
            Context = context;
            Menu = new Android.Views.Menu(context);
        }

        public Context Context { get; }
        public IMenu Menu { get; }
        public MenuInflater MenuInflater => new MenuInflater(Context);
        internal Android.App.Activity Owner { get; private set; }

        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, Menu);

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener)
        {
            this.listener = listener;
        }

        public void Show()
        {
            var device = Device.Current;
            Owner = Context as Android.App.Activity ?? device.TopActivity;
            device.Popup = this;
        }

        public void Dismiss()
        {
            var device = Device.Current;
            if (device.Popup == this)
                device.Popup = null;
        }

        /// <summary>Picks an item, as a touch does: the popup closes and the listener gets the item.</summary>
        public bool PerformItemClick(IMenuItem item)
        {
            Dismiss();
            return listener == null || listener.OnMenuItemClick(item);
        }

        public interface IOnMenuItemClickListener
        {
            bool OnMenuItemClick(IMenuItem item);
        }
    }
}
