/*
 * Defines one ranked customer row and the API reply that carries a list of them, plus display
 * strings for the totals and the customer number.
 */
using System;
namespace ShopManager
{
    public class TopCustomer
    {
        public int Pos { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string GroupKey { get; set; }
        public float Total { get; set; }
        public int Orders { get; set; }


        public TopCustomer()
        {
            Pos = 0;
            Number = "";
            Name = "";
            GroupKey = "";
            Total = 0;
            Orders = 0;
        }


        /// <summary>
        /// Total is rounded to whole units with culture group separators, so 15320.75 becomes
        /// "15,321"; Orders, being an int, only gains separators.
        /// </summary>
        public string TotalFormatted { get { return String.Format("{0:N0}", Total); } }
        public string OrdersFormatted { get { return String.Format("{0:N0}", Orders); } }
        public string NumberFormatted { get { return "# " + Number; } }


        public override string ToString()
        {
            return string.Format("[TopCustomer: Pos={0}, Number={1}, Name={2}, GroupKey={3}, Total={4}, Orders={5}, TotalFormatted={6}, OrdersFormatted={7}]", Pos, Number, Name, GroupKey, Total, Orders, TotalFormatted, OrdersFormatted);
        }
    }


    public class TopCustomerData : ApiResponse
    {
        public System.Collections.Generic.List<TopCustomer> Data { get; set; }

        public TopCustomerData() : base()
        {
            // The list starts empty rather than null until a reply fills it.
            Data = new System.Collections.Generic.List<TopCustomer>();
        }


        public override string ToString()
        {
            // Formatting the List directly prints its type name rather than the customers.
            return string.Format("[TopCustomerData: Customers={0}]", Data);
        }
    }
}
