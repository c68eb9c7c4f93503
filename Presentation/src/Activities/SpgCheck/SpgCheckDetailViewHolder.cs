/*
 * Holds the views of one checked-order row and reports taps on the whole row, as its adapter
 * position, to the callback given at construction.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using System;

namespace Presentation.Activities.SpgCheck
{
    public class SpgCheckDetailViewHolder : RecyclerView.ViewHolder, View.IOnClickListener
    {
        private Action<int> itemClicked;

        public TextView ItemTitle { get; private set; }
        public TextView ItemAmount { get; private set; }
        public TextView ItemVariant { get; private set; }
        public TextView ItemQty { get; private set; }
        public View ItemScanStatus { get; private set; }

        public SpgCheckDetailViewHolder(View itemView, Action<int> itemClicked) : base(itemView)
        {
            ItemTitle = itemView.FindViewById<TextView>(Resource.Id.spgDetailItemTitleTextView);
            ItemAmount = itemView.FindViewById<TextView>(Resource.Id.spgDetailItemAmountTextView);
            ItemVariant = itemView.FindViewById<TextView>(Resource.Id.spgDetailItemVariantTextView);
            ItemQty = itemView.FindViewById<TextView>(Resource.Id.spgDetailItemQtyTextView);
            ItemScanStatus = itemView.FindViewById<View>(Resource.Id.spgDetailItemReceiptCounterView);
            this.itemClicked = itemClicked;
            itemView.SetOnClickListener(this);
        }

        /// <summary>
        /// AdapterPosition is read at tap time, so it follows rows that moved after binding.
        /// RecyclerView reports -1 (NoPosition) while the holder's position is pending, and the
        /// callback receives that value too.
        /// </summary>
        public void OnClick(View v)
        {
            itemClicked(AdapterPosition);
        }
    }
}
