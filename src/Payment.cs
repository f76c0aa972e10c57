/*
 * Name and description of an order's payment method, with a bracketed text form for debug output.
 */
namespace ShopManager
{
    public class Payment
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";

        public override string ToString()
        {
            return $"[Payment: Name={Name}, Description={Description}]";
        }
    }
}
