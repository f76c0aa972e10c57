/*
 * Order as returned by the shop API, with nested customer, billing, payment and status objects,
 * its article lines, and formatted properties for display binding. TotalPositions is a stored
 * value, so Recalc must run after Details changes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
namespace ShopManager
{
    public class Order
    {
        public int Pos { get; set; }
        public string Number { get; set; }
        public int Status { get; set; }
        public int Cleared { get; set; }
        public Double InvoiceAmount { get; set; }
        public string Currency { get; set; }
        public string PartnerId { get; set; }
        public DateTime OrderTime { get; set; }
        public Customer Customer { get; set; }
        public Billing Billing { get; set; }
        public Payment Payment { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public Dispatch Dispatch { get; set; }
        public DeliveryStatus DeliveryStatus { get; set; }
        public string CustomerComment { get; set; }
        public int TotalPositions { get; set; }
        public List<Article> Details { get; set; }

        /// <summary>
        /// Strings, the amount and the line list start empty instead of null. Billing is created
        /// here, but Customer, Payment and the status objects stay null until they are assigned.
        /// </summary>
        public Order()
        {
            Pos = 0;
            Number = "";
            Status = 0;
            Cleared = 0;
            InvoiceAmount = 0.0;
            Currency = "";
            PartnerId = "";
            CustomerComment = "";
            OrderTime = DateTime.MinValue;
            Details = new List<Article>();
            this.Billing = new Billing();
        }

        /// <summary>
        /// Sums Quantity over all lines, so it counts items, not lines. For example, two lines with
        /// quantities 2 and 3 give TotalPositions 5; an empty list gives 0.
        /// </summary>
        public void Recalc()
        {
            TotalPositions = 0;
            foreach (var article in Details)
            {
                TotalPositions += article.Quantity;
            }
        }
        /// <summary>
        /// Formats the amount with two decimals and the current culture's group separator, then
        /// adds the symbol for the currency code. In an en-US culture, 1234.5 becomes "1,234.50".
        /// </summary>
        public string OrderAmountFormatted { get => InvoiceAmount.ToString("N2")+" "+ Api.GetCurrencySymbol(Currency); }

        /// <summary>
        /// When Customer is null, both parts are null and concatenate as empty, which leaves a
        /// single space.
        /// </summary>
        public string CustomerName { get => this.Customer?.FirstName + " " + this.Customer?.LastName;  }
        
        /// <summary>
        /// Converts to device local time before formatting. If OrderTime has Kind Unspecified,
        /// ToLocalTime treats it as UTC.
        /// </summary>
        public string OrderDateFormatted { get =>  OrderTime.ToLocalTime().ToString("dd.MM.yy HH:mm"); }

        public string OrderNumberFormatted { get => "# " + Number; }
        /// <summary>
        /// An empty partner id gives an empty string. Otherwise a localized prefix and a space come
        /// before the id.
        /// </summary>
        public string PartnerIdFormatted { get => PartnerId != "" ? L10nExtension.L10n("PartnerId", "")+" "+PartnerId : ""; }


        public override string ToString()
        {
            // Details appears as the list's type name, not its items. Null nested objects print as
            // empty.
            return $"[Order: Pos={Pos}, Number={Number}, Status={Status}, Cleared={Cleared}, InvoiceAmount={InvoiceAmount}, Currency={Currency}, OrderTime={OrderTime}, Customer={Customer}, PaymentStatus={PaymentStatus}, OrderStatus={OrderStatus}, Dispatch={Dispatch}, Details={Details}, OrderAmountFormatted={OrderAmountFormatted}, CustomerName={CustomerName}, OrderDateFormatted={OrderDateFormatted}, OrderNumberFormatted={OrderNumberFormatted}]";
        }
    }
}
