/*
 * Country with a display name and codes; Billing and Shipping print its Name after the city.
 */
namespace ShopManager
{
    public class Country
    {
        public string Name { get; set; } = "";
        public string IsoName { get; set; } = "";
        public string Iso { get; set; } = "";
        public string Iso3 { get; set; } = "";
    }
}
