/*
 * Name and description of an order's status; Order.ToString embeds its bracketed text.
 */
namespace ShopManager
{
    public class OrderStatus
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";

        public override string ToString()
        {
            return $"[OrderStatus: Name={Name}, Description={Description}]";
        }
    }
}
