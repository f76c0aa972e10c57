/*
 * Statistics payload. TurnoverData holds one period's figures, and StatsData bundles the period
 * list with overall totals, today's values, sums and current users. The constructors set every
 * numeric field to zero and Data to an empty list.
 */
using System;
using System.Collections.Generic;

namespace ShopManager
{
    /// <summary>
    /// Turnover, visitors, new customers and orders for one period; Item identifies the period
    /// within the series.
    /// </summary>
    public class TurnoverData
    {
        public int Item { get; set; }
        public Double Turnover { get; set; }
        public Int32 Visitors { get; set; }
        public Int32 NewCustomers { get; set; }
        public Int32 Orders { get; set; }

        /// <summary>
        /// Every field starts at zero, so a period missing from the response reads as empty.
        /// </summary>
        public TurnoverData()
        {
            Item = 0;
            Turnover = 0.0;
            Visitors = 0;
            NewCustomers = 0;
            Orders = 0;
        }


        public override string ToString()
        {
            // Prints all five fields in declaration order for debug output.
            return string.Format("[TurnoverData: Item={0}, Turnover={1}, Visitors={2}, NewCustomers={3}, Orders={4}]", Item, Turnover, Visitors, NewCustomers, Orders);
        }
    }

    /// <summary>
    /// ShopsViewModel copies TodayTurnover and TodayOrders into the stored shop after each refresh.
    /// The other figures are carried here for display.
    /// </summary>
    public class StatsData
    {
        public List<TurnoverData> Data { get; set; }
        /// <summary>
        /// Gd is not set by the constructor, so it stays null until assigned, unlike Data, which
        /// starts as an empty list.
        /// </summary>
        public List<float> Gd { get; set; }
        public Double Conversion { get; set; }
        public int OrdersOpen { get; set; }
        public int OrdersPending { get; set; }
        public Double TotalTurnover { get; set; }
        public Double AverageTurnover { get; set; }
        public int TotalOrders { get; set; }
        public int TotalCustomers { get; set; }
        public int TotalVisitors { get; set;  }
        /// <summary>
        /// The Today values are separate from the Total and Sum values, and refreshing the shop
        /// list reads only these.
        /// </summary>
        public Double TodayTurnover { get; set; }
        public int TodayVisitors { get; set; }
        public int TodayNewCustomers { get; set; }
        public int TodayOrders { get; set; }
        public Double SumTurnover { get; set; }
        public int SumVisitors { get; set; }
        public int SumNewCustomers { get; set; }
        public int SumOrders { get; set; }
        public int CurrentUsers { get; set; }

        /// <summary>
        /// All counters and amounts start at zero, so unset fields read as 0.
        /// </summary>
        public StatsData()
        {
            Data = new List<TurnoverData>();
            Conversion = 0.0;
            OrdersOpen = 0;
            OrdersPending = 0;
            TotalTurnover = 0.0;
            AverageTurnover = 0.0;
            TotalOrders = 0;
            TotalCustomers = 0;
            TotalVisitors = 0;
            TodayTurnover = 0.0;
            TodayVisitors = 0;
            TodayNewCustomers = 0;
            TodayOrders = 0;
            SumTurnover = 0.0;
            SumVisitors = 0;
            SumNewCustomers = 0;
            SumOrders = 0;
            CurrentUsers = 0;
        }


        public override string ToString()
        {
            // Data appears as the list's type name, not its items, and Gd is left out of the
            // output.
            return string.Format("[StatsData: Data={0}, Conversion={1}, OrdersOpen={2}, OrdersPending={3}, TotalTurnover={4}, AverageTurnover={5}, TotalOrders={6}, TotalCustomers={7}, TotalVisitors={8}, TodayTurnover={9}, TodayVisitors={10}, TodayNewCustomers={11}, TodayOrders={12}, SumTurnover={13}, SumVisitors={14}, SumNewCustomers={15}, SumOrders={16}, CurrentUsers={17}]",
                Data, Conversion, OrdersOpen, OrdersPending, TotalTurnover, AverageTurnover, TotalOrders, TotalCustomers, TotalVisitors, TodayTurnover, TodayVisitors, TodayNewCustomers, TodayOrders, SumTurnover, SumVisitors, SumNewCustomers, SumOrders, CurrentUsers);
        }
    }
}
