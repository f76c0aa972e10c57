/*
 * Name and description of an order's payment status; Order.ToString embeds its bracketed text.
 */
namespace ShopManager
{
    public class PaymentStatus
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";

        public override string ToString()
        {
            return $"[PaymentStatus: Name={Name}, Description={Description}]";
        }
    }
}
