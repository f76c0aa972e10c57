/*
 * Customer record that nests a Shipping and a Billing address. Both are created empty, so they can
 * be read before any data is assigned.
 */
using System;

namespace ShopManager
{
    public class Customer
    {
        public string Number { get; set; } = "";
        public string Title { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string EMail { get; set; } = "";
        public DateTime Birthday { get; set; }
        public string InternalComment { get; set; } = "";
        public Shipping Shipping { get; set; } = new Shipping();
        public Billing Billing { get; set; } = new Billing();

        public string FullName =>FirstName + " " + LastName;
        /// <summary>
        /// A Birthday left at the default DateTime.MinValue is shown as "---". Any other value uses
        /// the current culture's short date format.
        /// </summary>
        public string BirthdayFormatted => Birthday == DateTime.MinValue ? "---" : Birthday.ToShortDateString();
    }
}
