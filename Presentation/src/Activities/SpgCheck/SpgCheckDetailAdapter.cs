/*
 * Binds a list of checked order lines to rows showing description, variant, quantity, amount and a
 * colored counted marker. SetItems swaps the whole list and redraws every row. Rows are created as
 * SpgCheckDetailViewHolder, whose views OnBindViewHolder fills.
 */
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Presentation.Utils.Utils;
using LSRetail.Omni.Domain.DataModel.ScanPayGo.Checkout;
using System.Collections.Generic;

namespace Presentation.Activities.SpgCheck
{
    public class SpgCheckDetailAdapter : RecyclerView.Adapter
    {
        private List<OrderCheckLines> items;

        public SpgCheckDetailAdapter()
        {
        }

        public void SetItems(List<OrderCheckLines> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// A list that was never set counts as empty, so the RecyclerView asks for no rows before
        /// SetItems is called.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                if (items == null)
                {
                    return 0;
                }
                return items.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = items[position];
            if (item != null)
            {
                if (holder is SpgCheckDetailViewHolder vh)
                {
                    vh.ItemTitle.Text = item.ItemDescription;
                    vh.ItemVariant.Text = item.VariantDescription;
                    // Quantity is formatted with at most two decimals and no trailing zeros: 2.5
                    // gives "2.5", 3 gives "3" and 1.256 gives "1.26". When a unit description is
                    // present, it follows after a space, and the text is then placed in the
                    // item_qty format string.
                    if (string.IsNullOrEmpty(item.UOMDescription))
                    {
                        vh.ItemQty.Text = string.Format(vh.ItemQty.Context.GetString(Resource.String.item_qty), item.Quantity.ToString("0.##"));
                    }
                    else
                    {
                        vh.ItemQty.Text = string.Format(vh.ItemQty.Context.GetString(Resource.String.item_qty), item.Quantity.ToString("0.##") + " " + item.UOMDescription);
                    }
                    vh.ItemAmount.Text = item.Amount.ToString("0.##");
                    // Counted lines get the itemCountedColor marker; all others get LSOrange.
                    if (item.QuantityCounted)
                    {
                        vh.ItemScanStatus.SetBackgroundResource(Resource.Color.itemCountedColor);
                    }
                    else
                    {
                        vh.ItemScanStatus.SetBackgroundResource(Resource.Color.LSOrange);
                    }
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new SpgCheckDetailViewHolder(ViewUtils.Inflate(LayoutInflater.From(parent.Context), Resource.Layout.spgcheckdetailitem, parent, true),
                                            position => { var item = items[position];});
        }
    }
}
