/*
 * Holds the billing address for an order or customer as strings that default to empty, plus a
 * Country that starts as an empty object. Computed properties build the display text for the name
 * and a multi-line address.
 */
namespace ShopManager
{
    public class Billing
    {
        public string Company { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Street { get; set; } = "";
        public string ZipCode { get; set; } = "";
        public string City { get; set; } = "";
        public Country Country { get; set; } = new Country();
        public string Phone { get; set; } = "";
        public string AdditionalAddressLine1 { get; set; } = "";

        public string AdditionalAddressLine2 { get; set; } = "";

        /// <summary>
        /// When a company is set, it goes on its own line above the person. For example, Company
        /// "C", FirstName "A" and LastName "B" give "C\nA B".
        /// </summary>
        public string FullName { get => Company != "" ? Company + "\n" + FirstName + " " + LastName : FirstName + " " + LastName; }

        /// <summary>
        /// Empty street and extra address lines are skipped, so they add no blank lines. The zip,
        /// city and country line is always added, so a fully empty record yields two spaces
        /// followed by "()".
        /// </summary>
        public string FullAddress { get{
                string address = "";
                if (Street != "")
                    address += Street + "\n";
                if (AdditionalAddressLine1 != "")
                    address += AdditionalAddressLine1 + "\n";
                if (AdditionalAddressLine2 != "")
                    address += AdditionalAddressLine2 + "\n";
                address += ZipCode + " " + City + $" ({Country.Name})";
                return address;
            }
        }

        /// <summary>
        /// Null and empty phone values both count as having no phone.
        /// </summary>
        public bool HasPhone { get => !string.IsNullOrEmpty(Phone); }
    }
}
