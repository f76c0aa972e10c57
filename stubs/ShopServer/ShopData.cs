// Shop API stand-in: the data file's model and the figures computed from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ShopServer
{
    public class ServerData
    {
        public List<Account> Accounts { get; set; } = new();
    }

    public class State
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
    }

    public class Country
    {
        public string Name { get; set; } = "";
        public string IsoName { get; set; } = "";
        public string Iso { get; set; } = "";
        public string Iso3 { get; set; } = "";
    }

    public class Address
    {
        public string Company { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Street { get; set; } = "";
        public string ZipCode { get; set; } = "";
        public string City { get; set; } = "";
        public Country Country { get; set; } = new();
        public string Phone { get; set; } = "";
        public string AdditionalAddressLine1 { get; set; } = "";
        public string AdditionalAddressLine2 { get; set; } = "";
    }

    public class Customer
    {
        public string Number { get; set; } = "";
        public string ShopId { get; set; } = "";
        public string Title { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string EMail { get; set; } = "";
        public DateTime? Birthday { get; set; }
        public string InternalComment { get; set; } = "";
        public int RegisteredDaysAgo { get; set; }
        public Address Billing { get; set; } = new();
        public Address Shipping { get; set; } = new();
    }

    public class Article
    {
        public string ArticleId { get; set; } = "";
        public string ArticleNumber { get; set; } = "";
        public string ArticleName { get; set; } = "";
        public string SupplierNumber { get; set; } = "";
        public string EAN { get; set; } = "";
        public string SupplierId { get; set; } = "";
        public string SupplierName { get; set; } = "";
        public double Price { get; set; }
        public double PseudoPrice { get; set; }
        public double Tax { get; set; }
        public bool Active { get; set; }
        public bool Highlight { get; set; }
        public bool LastStock { get; set; }
        public int InStock { get; set; }
        public bool ShippingFree { get; set; }
        public string ShippingTime { get; set; } = "";
        public string Image { get; set; } = "";
        public string Url { get; set; } = "";
    }

    public class OrderLine
    {
        public string ArticleNumber { get; set; } = "";
        public int Quantity { get; set; }
        public double Price { get; set; }
    }

    public class Order
    {
        public string Number { get; set; } = "";
        public string ShopId { get; set; } = "";
        public int DaysAgo { get; set; }
        public string Time { get; set; } = "12:00";
        public string CustomerNumber { get; set; } = "";
        public string PartnerId { get; set; } = "";
        public string Comment { get; set; } = "";
        public string OrderState { get; set; } = "";
        public string PaymentState { get; set; } = "";
        public string Payment { get; set; } = "";
        public string Dispatch { get; set; } = "";
        public string DeliveryState { get; set; } = "";
        public List<OrderLine> Lines { get; set; } = new();

        public double Amount => Lines.Sum(l => l.Quantity * l.Price);
    }

    public class Visit
    {
        public int DaysAgo { get; set; }
        public int Count { get; set; }
    }

    public class Subshop
    {
        public string ShopId { get; set; } = "";
        public string Shopname { get; set; } = "";
        public string Shoptitle { get; set; } = "";
        public string Shophost { get; set; } = "";
        public string Currency { get; set; } = "EUR";
        public int CurrencyPos { get; set; }
        public bool Maintenance { get; set; }
        public string Message { get; set; } = "";
        public int CurrentUsers { get; set; }
        public List<Visit> Visitors { get; set; } = new();
    }

    public class Attendee
    {
        public string Id { get; set; } = "";
        public string Participant { get; set; } = "";
        public string TicketNumber { get; set; } = "";
        public string Hash { get; set; } = "";
        public int Status { get; set; }
        public int StatusBefore { get; set; }
    }

    public class ShopEvent
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string ShortDescription { get; set; } = "";
        public string Image { get; set; } = "";
        public string Place { get; set; } = "";
        public string Street { get; set; } = "";
        public string ZIP { get; set; } = "";
        public string City { get; set; } = "";
        public string Country { get; set; } = "";
        public int StartsInDays { get; set; }
        public string StartTime { get; set; } = "18:00";
        public int Hours { get; set; } = 3;
        public int MaxParticipants { get; set; }
        public List<Attendee> Participants { get; set; } = new();
    }

    public class Account
    {
        public string Name { get; set; } = "";
        /// <summary>Shopware 5: the API key; Shopware 6: SW6_clientid_secret.</summary>
        public string Key { get; set; } = "";
        public bool Events { get; set; }
        public string Version { get; set; } = "";
        public string Revision { get; set; } = "";
        public string PluginVersion { get; set; } = "";
        public int ApiVersion { get; set; }
        public string TimeZone { get; set; } = "Europe/Berlin";
        public List<Subshop> Shops { get; set; } = new();
        public List<State> OrderStates { get; set; } = new();
        public List<State> PaymentStates { get; set; } = new();
        public List<State> PaymentMeans { get; set; } = new();
        public List<State> Dispatches { get; set; } = new();
        public List<State> DeliveryStates { get; set; } = new();
        public List<Customer> Customers { get; set; } = new();
        public List<Article> Articles { get; set; } = new();
        public List<Order> Orders { get; set; } = new();
        public List<ShopEvent> ShopEvents { get; set; } = new();

        public bool IsShopware6 => Key.StartsWith("SW6_");

        /// <summary>Today in the shop's time zone.</summary>
        public DateTime Now => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(TimeZone));

        public DateTime TimeOf(Order order) => Now.Date.AddDays(-order.DaysAgo) + TimeSpan.Parse(order.Time, CultureInfo.InvariantCulture);

        /// <summary>The orders of one subshop, or of all when shopId is empty.</summary>
        public IEnumerable<Order> OrdersOf(string shopId) => Orders.Where(o => shopId == "" || o.ShopId == shopId);

        public IEnumerable<Subshop> ShopsOf(string shopId) => Shops.Where(s => shopId == "" || s.ShopId == shopId);
    }

    /// <summary>
    /// A statistics range cut into periods, newest first: period 0 is today, this week, this month or
    /// this year.
    /// </summary>
    public class Periods
    {
        readonly DateTime _today;
        readonly string _unit;

        public int Count { get; }
        /// <summary>Periods in the moving average of the turnover; 0 for none.</summary>
        public int Window { get; }

        public Periods(DateTime today, string range, int apiVersion)
        {
            _today = today.Date;
            int incomplete = apiVersion >= 4 ? 1 : 0;
            switch (range)
            {
                case "day2": _unit = "day"; Count = 29 + incomplete; Window = 56; break;
                case "week": _unit = "week"; Count = 8; Window = 16; break;
                case "week2": _unit = "week"; Count = 16; Window = 24; break;
                case "month": _unit = "month"; Count = 12 + incomplete; Window = 24; break;
                case "month2": _unit = "month"; Count = 24 + incomplete; Window = 48; break;
                case "year": _unit = "year"; Count = 5; break;
                case "year2": _unit = "year"; Count = 10; break;
                default: _unit = "day"; Count = 7 + incomplete; Window = 28; break;
            }
        }

        /// <summary>The period (0 = current) a day falls in, or -1 in the future.</summary>
        public int IndexOf(DateTime day)
        {
            day = day.Date;
            if (day > _today) return -1;
            switch (_unit)
            {
                case "week":
                    var monday = _today.AddDays(-(((int)_today.DayOfWeek + 6) % 7));
                    return day >= monday ? 0 : (int)((monday - day).TotalDays - 1) / 7 + 1;
                case "month": return (_today.Year - day.Year) * 12 + _today.Month - day.Month;
                case "year": return _today.Year - day.Year;
                default: return (int)(_today - day).TotalDays;
            }
        }
    }
}
