/*
 * API response that holds a list of orders, initialised empty so it can be iterated before
 * loading. ToString shows the list's type name.
 */
using System.Collections.Generic;

namespace ShopManager
{
    public class OrderData : ApiResponse
    {
        public List<Order> Data { get; set; }

        public OrderData() : base()
        {
            Data = new List<Order>();
        }

        public override string ToString()
        {
            return $"[OrderData: Data={Data}]";
        }
    }
}
