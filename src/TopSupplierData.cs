/*
 * Models the top-suppliers response: an ApiResponse carrying a list of supplier entries. Each
 * entry holds a position, totals and the display strings that SupplierViewCell binds to.
 */
using System;
using System.Collections.Generic;

namespace ShopManager
{
	public class TopSupplier
	{
		public int Pos { get; set; }
		public string SupplierId { get; set; }
		public string SupplierName { get; set; }
		public float Total { get; set; }
		public int Orders { get; set; }

		public TopSupplier()
		{
			this.Pos = 0;
			this.SupplierId = "";
			this.SupplierName = "";
			this.Total = 0;
			this.Orders = 0;
		}


		public string TotalFormatted
        {
			get
            {
				// N0 rounds to a whole number with the current culture's group separators; for
				// example, 1234.6f gives "1,235" in en-US.
				return String.Format("{0:N0}", this.Total);
            }
        }

		public string OrdersFormatted
		{
			get
			{
				// The count is followed by the word after it passes through L10n; for example,
				// Orders 3 gives "3 " plus that result.
				return String.Format("{0:N0} {1}", this.Orders, "Bestellungen".L10n());
			}
		}
	}

	public class TopSupplierData : ApiResponse
	{
		public List<TopSupplier> Data { get; set; }

        public TopSupplierData()
        {
			// Starts as an empty list, so code that reads Data before it is assigned can iterate
			// without a null check.
			this.Data = new List<TopSupplier>();
        }
	}
}
