/*
 * Shipping address with the same fields and the same company-above-name rule as Billing. Unlike
 * Billing, its address properties join every part without checking for empty lines.
 */
namespace ShopManager
{
    public class Shipping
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

        public string FullName { get => Company != "" ? Company + "\n" + FirstName + " " + LastName : FirstName + " " + LastName; }
        /// <summary>
        /// Short form: street, then zip, city and country, with the extra address lines left out.
        /// </summary>
        public string Address { get => Street + "\n" + ZipCode + " " + City + $" ({Country.Name})"; }
        /// <summary>
        /// Each extra line always adds a newline. When both are empty, two blank lines appear
        /// between the street and the city line.
        /// </summary>
        public string FullAddress { get => Street + "\n" + AdditionalAddressLine1 + "\n" + AdditionalAddressLine2 + "\n" + ZipCode + " " + City + $" ({Country.Name})"; }

        /// <summary>
        /// Null and empty phone values both count as having no phone.
        /// </summary>
        public bool HasPhone { get => !string.IsNullOrEmpty(Phone); }
    }
}
