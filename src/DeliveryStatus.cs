/*
 * Name and description of an order's delivery status, with a bracketed text form for debug output.
 */
namespace ShopManager
{
    public class DeliveryStatus
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";

        public override string ToString()
        {
            return $"[DeliveryStatus: Name={Name}, Description={Description}]";
        }
    }
}
