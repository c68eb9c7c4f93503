/*
 * Shows one row per picking label, with a document-id hint and an editable whole-number count of
 * labels to print, and reports each accepted edit to the owner as (row position, count). The flow
 * mirrors the quantity-edit adapter: SetItems copies the labels and refreshes, each row holder
 * watches its own field, and the holder's callback forwards through the adapter's itemChanged
 * delegate. Counts here are integers parsed with Int32.TryParse, and a zero count is shown as an
 * empty field.
 */
using System;
using System.Collections.Generic;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.TextField;
using LSRetail.Omni.Domain.DataModel.Inventory.CustomerOrders;
using Presentation.Utils.Utils;

namespace Presentation.Adapters
{
    public class CustomerOrderPrintLabelAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Null until SetItems; ItemCount then reports zero rows.
        /// </summary>
        private List<COPickingLabel> labels;
        private Action<int, int> itemChanged;

        private class CustomerOrderEditQtyViewHolder : RecyclerView.ViewHolder, ITextWatcher
        {
            private Action<int, int> itemChanged;

            public TextInputLayout BoxNumber { get; private set; }
            public EditText Quantity { get; private set; }

            public CustomerOrderEditQtyViewHolder(View itemView, Action<int, int> itemChanged) : base(itemView)
            {
                this.BoxNumber = itemView.FindViewById<TextInputLayout>(Resource.Id.txtLayoutBoxNumber);
                this.Quantity = itemView.FindViewById<EditText>(Resource.Id.txtEditQuantity);

                // Number-class input, so the keyboard offers digits for a whole count.
                this.Quantity.InputType = Android.Text.InputTypes.ClassNumber;
                this.Quantity.AddTextChangedListener(this);

                this.itemChanged = itemChanged;
            }

            /// <summary>
            /// Same limits as the quantity adapter: more than 10 characters clears the field, and a
            /// count above 1000000 clears it without reporting.
            /// </summary>
            public void AfterTextChanged(IEditable s)
            {
                if (Quantity.Text.Length > 10) // Bigint - 19.
                {
                    Quantity.Text = string.Empty;
                }

                int value = 0;
                // TryParse leaves value at 0 when the text is empty or not an int. A 10-character
                // entry such as "9999999999" passes the length check but overflows Int32, so 0 is
                // reported.
                Int32.TryParse(Quantity.Text, out value);

                if (value > 1000000) //Numeric 38.
                {
                    Quantity.Text = string.Empty;
                    return;
                }

                this.itemChanged(AdapterPosition,value);
            }

            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
            {
            }

            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
            {
            }
        }

        public CustomerOrderPrintLabelAdapter(Action<int, int> itemChanged)
        {
            this.itemChanged = itemChanged;
        }

        public void SetItems(List<COPickingLabel> labels)
        {
            // The list is copied, so the caller's later changes show only after another SetItems
            // call.
            this.labels = new List<COPickingLabel>(labels);
            NotifyDataSetChanged();
        }

        public override long GetItemId(int position)
        {
            // Ids equal positions, not labels.
            return position;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var data = this.labels[position];
            if (data != null)
            {
                var typedHolder = holder as CustomerOrderEditQtyViewHolder;
                if (typedHolder != null)
                {
                    typedHolder.BoxNumber.Hint = string.Format(typedHolder.BoxNumber.Context.GetString(Resource.String.BoxNumber), data.DocumentId);
                    // A zero count shows an empty field rather than "0". Setting empty text makes
                    // the watcher report 0, which matches the stored count.
                    if (data.NoOfLablesToPrint == 0)
					{
						typedHolder.Quantity.Text = string.Empty;
					}
					else
					{
						// Any other count is shown as is, and the watcher reports it back when the
						// text is set.
						typedHolder.Quantity.Text = data.NoOfLablesToPrint.ToString();
					}
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var cardView = ViewUtils.Inflate(LayoutInflater.From(parent.Context), Resource.Layout.CellCustomerOrderEditQty, parent, true);
            // Forwards edits to the adapter's delegate when it is set.
            return new CustomerOrderEditQtyViewHolder(cardView, (position,quantity) => 
            {
                this.itemChanged?.Invoke(position, quantity);
            });
        }

        public override int ItemCount
        {
            get
            {
                if (this.labels == null)
                {
                    return 0;
                }

                return this.labels.Count;
            }
        }
    }
}
