/*
 * MessagingCenter payload with a shop name and an optional ShopConfig. The parameterless form,
 * with an empty name and a null shop, is what DeleteShop sends.
 */
namespace ShopManager
{
    public class MsgShop
    {
        public string name { get; set; }
        public ShopConfig shop { get; set; }

        public MsgShop() : this("", null)
        {

        }

        public MsgShop(string name, ShopConfig shop = null)
        {
            this.name = name;
            this.shop = shop;
        }
    }
}
