/*
 * Name and description of an order's dispatch method; Order.ToString embeds its bracketed text.
 */
namespace ShopManager
{
    public class Dispatch
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";

        public override string ToString()
        {
            return $"[Dispatch: Name={Name}, Description={Description}]";
        }
    }
}
