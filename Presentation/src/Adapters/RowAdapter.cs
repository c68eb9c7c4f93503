/*
 * Gives RecyclerView one row layout with a title, a detail line and an optional overflow button,
 * and lets subclasses supply only the two texts. The list is held by reference and replaced as a
 * whole through SetItems, which redraws every row; no row-level change notices are sent. Click
 * handlers are wired once per created view holder and read the holder's current position when
 * tapped, so they follow recycled rows. TextRowAdapter takes the texts as functions, while the
 * other subclasses fix them for their model type.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using Presentation.Utils.Utils;

namespace Presentation.Adapters
{
    /// <summary>
    /// A list of rows with a title and a detail line; a tap on a row reports its item, and with an
    /// overflow action the row's menu button reports the button and the item.
    /// </summary>
    public abstract class RowAdapter<T> : RecyclerView.Adapter
    {
        private readonly Action<T> itemClicked;
        private readonly Action<View, T> overflowClicked;
        /// <summary>
        /// The adapter holds the caller's own list, so items added to it appear only after SetItems
        /// is called again.
        /// </summary>
        protected List<T> items;

        protected RowAdapter(Action<T> itemClicked, Action<View, T> overflowClicked = null)
        {
            this.itemClicked = itemClicked;
            this.overflowClicked = overflowClicked;
        }

        /// <summary>
        /// Null is accepted and shows as zero rows through ItemCount.
        /// </summary>
        public void SetItems(List<T> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }

        protected abstract string Title(T item);
        protected abstract string Detail(T item);

        /// <summary>
        /// Returning zero for a null list keeps RecyclerView from binding rows before SetItems is
        /// called.
        /// </summary>
        public override int ItemCount => items == null ? 0 : items.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var row = (RowViewHolder)holder;
            row.Title.Text = Title(items[position]);
            row.Detail.Text = Detail(items[position]);
            // Visibility is set on every bind because holders are reused across rows.
            row.Overflow.Visibility = overflowClicked == null ? ViewStates.Gone : ViewStates.Visible;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Rows are inflated without being attached to the parent; RecyclerView adds them
            // itself.
            var row = new RowViewHolder(ViewUtils.Inflate(LayoutInflater.From(parent.Context), Resource.Layout.row_list_item, parent, false));
            // AdapterPosition is read at tap time rather than at creation, so a recycled holder
            // reports the item it now shows.
            row.ItemView.Click += (sender, args) => itemClicked(items[row.AdapterPosition]);
            // The null-conditional call makes a tap do nothing when no overflow action was given.
            row.Overflow.Click += (sender, args) => overflowClicked?.Invoke(row.Overflow, items[row.AdapterPosition]);
            return row;
        }

        private class RowViewHolder : RecyclerView.ViewHolder
        {
            public TextView Title { get; }
            public TextView Detail { get; }
            public View Overflow { get; }

            public RowViewHolder(View itemView) : base(itemView)
            {
                Title = itemView.FindViewById<TextView>(Resource.Id.rowTitle);
                Detail = itemView.FindViewById<TextView>(Resource.Id.rowDetail);
                Overflow = itemView.FindViewById(Resource.Id.rowOverflow);
            }
        }
    }

    /// <summary>
    /// Rows whose texts come from the given functions (menu entries, document and worksheet lines).
    /// </summary>
    public class TextRowAdapter<T> : RowAdapter<T>
    {
        private readonly Func<T, string> title;
        private readonly Func<T, string> detail;

        public TextRowAdapter(Func<T, string> title, Func<T, string> detail, Action<T> itemClicked) : base(itemClicked)
        {
            this.title = title;
            this.detail = detail;
        }

        protected override string Title(T item) => title(item);
        protected override string Detail(T item) => detail(item);
    }

    public class ItemLookupAdapter : RowAdapter<InventoryItem>
    {
        public bool CanLoadMoreItems { get; set; } = true;

        public ItemLookupAdapter(Action<InventoryItem> itemClicked) : base(itemClicked) { }

        protected override string Title(InventoryItem item) => item.Description;
        protected override string Detail(InventoryItem item) => item.Id;
    }

    public class ActiveDocumentAdapter : RowAdapter<ActiveDocumentValue>
    {
        public ActiveDocumentAdapter(Action<ActiveDocumentValue> itemClicked) : base(itemClicked) { }

        protected override string Title(ActiveDocumentValue item) => item.Name;
        protected override string Detail(ActiveDocumentValue item) => item.Id;
    }

    public class DocumentAdapter : RowAdapter<Document>
    {
        public DocumentAdapter(Action<Document> itemClicked) : base(itemClicked) { }

        protected override string Title(Document item) => item.DocumentNumber + " " + item.Description;
        /// <summary>
        /// Shows the expected date in short date form (empty when null), then quantity left over
        /// total, such as 3/10.
        /// </summary>
        protected override string Detail(Document item) => item.ExpectedDate?.ToString("d") + " " + item.QtyLeft + "/" + item.TotalQty;
    }

    public class MaskListAdapter : RowAdapter<Mask>
    {
        public MaskListAdapter(Action<Mask> itemClicked, Action<View, Mask> overflowClicked) : base(itemClicked, overflowClicked) { }

        /// <summary>
        /// Replaces the whole list and redraws, as SetItems does.
        /// </summary>
        public void SetMasks(List<Mask> masks) => SetItems(masks);

        protected override string Title(Mask item) => item.Description;
        /// <summary>
        /// The detail line shows the worksheet's journal line count as text.
        /// </summary>
        protected override string Detail(Mask item) => item.Journal.NumberOfJournalLines.ToString();
    }
}
