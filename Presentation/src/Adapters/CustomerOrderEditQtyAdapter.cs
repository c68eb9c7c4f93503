/*
 * Shows a list of picking box lines, each as a row with a box-number hint and an editable
 * quantity, and reports each accepted quantity edit to the owner as (row position, value).
 * SetItems copies the lines and refreshes the list. OnCreateViewHolder gives each row holder a
 * callback that forwards to the adapter's own itemChanged delegate, so edits flow from holder to
 * adapter to owner. The adapter never writes edited quantities into its own list; keeping them is
 * up to the callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.TextField;
using LSOmni.DataAccess.Interface;
using LSRetail.Omni.Domain.DataModel.Base;
using LSRetail.Omni.Domain.DataModel.Base.Base;
using LSRetail.Omni.Domain.DataModel.Base.Utils;
using LSRetail.Omni.Domain.DataModel.Inventory.CustomerOrders;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using Presentation.Interfaces;
using Presentation.Models;
using Presentation.Utils.Utils;

namespace Presentation.Adapters
{
    public class CustomerOrderEditQtyAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Shallow copy made by SetItems; null until then, which ItemCount reports as zero rows.
        /// </summary>
        private List<CustomerPickingBoxLine> boxes;
        private Action<int, decimal> itemChanged;

        /// <summary>
        /// Row holder that is also its own text watcher, so each edit of the quantity field is
        /// checked and passed on with the row's current adapter position.
        /// </summary>
        private class CustomerOrderEditQtyViewHolder : RecyclerView.ViewHolder, ITextWatcher
        {
            private Action<int, decimal> itemChanged;

            public TextInputLayout BoxNumber { get; private set; }
            public EditText Quantity { get; private set; }

            public CustomerOrderEditQtyViewHolder(View itemView, Action<int, decimal> itemChanged) : base(itemView)
            {
                this.BoxNumber = itemView.FindViewById<TextInputLayout>(Resource.Id.txtLayoutBoxNumber);
                this.Quantity = itemView.FindViewById<EditText>(Resource.Id.txtEditQuantity);

                this.Quantity.AddTextChangedListener(this);

                this.itemChanged = itemChanged;
            }

            /// <summary>
            /// Text longer than 10 characters is cleared, e.g. "12345678901". A parsed value above
            /// 1000000 is cleared and not reported, e.g. 1000001, while 1000000 itself passes.
            /// Setting Text from here fires this watcher again with the new text.
            /// </summary>
            public void AfterTextChanged(IEditable s)
            {
                if (Quantity.Text.Length > 10) // Bigint - 19.
                {
                    Quantity.Text = string.Empty;
                }

                decimal value = DecimalUtils.ParseDecimal(Quantity.Text);

                if (value > 1000000) //Numeric 38.
                {
                    Quantity.Text = string.Empty;
                    return;
                }

                // Only values that passed both checks reach the owner, tagged with the position
                // the row holds at the time of the edit.
                this.itemChanged(AdapterPosition, value);
            }

            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
            {
            }

            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
            {
            }
        }

        public CustomerOrderEditQtyAdapter(Action<int, decimal> itemChanged)
        {
            this.itemChanged = itemChanged;
        }

        public void SetItems(List<CustomerPickingBoxLine> boxes)
        {
            // A new list, so later changes to the caller's list show only after another SetItems
            // call; the line objects themselves are shared.
            this.boxes = new List<CustomerPickingBoxLine>(boxes);
            NotifyDataSetChanged();
        }

        public override long GetItemId(int position)
        {
            // The id is the position, so ids follow rows rather than box lines.
            return position;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var data = this.boxes[position];
            if (data != null)
            {
                var typedHolder = holder as CustomerOrderEditQtyViewHolder;
                if (typedHolder != null)
                {
                    typedHolder.BoxNumber.Hint = string.Format(typedHolder.BoxNumber.Context.GetString(Resource.String.BoxNumber), data.BoxNo);
                    // Quantity is shown rounded to two decimals, e.g. 3.456 shows as 3.46. Setting
                    // Text fires the row's watcher, so binding also reports this value through
                    // itemChanged.
                    typedHolder.Quantity.Text = Math.Round(data.Qty, 2).ToString();
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var cardView = ViewUtils.Inflate(LayoutInflater.From(parent.Context), Resource.Layout.CellCustomerOrderEditQty, parent, true);
            // The lambda forwards to the adapter's delegate and skips the call when that delegate
            // is null.
            return new CustomerOrderEditQtyViewHolder(cardView, (position, quantity) => 
            {
                this.itemChanged?.Invoke(position, quantity);
            });
        }

        public override int ItemCount
        {
            get
            {
                if (this.boxes == null)
                {
                    return 0;
                }

                return this.boxes.Count;
            }
        }
    }
}
