using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ShopManager
{
    /// <summary>
    /// Article as received from the API: a line of an order (with Quantity) or an article of the
    /// shop's catalogue that ArticleEditPage changes.
    /// </summary>
    public class Article
    {
        public string ArticleId { get; set; } = "";
        public string ArticleNumber { get; set; } = "";
        public string ArticleName { get; set; } = "";
        public string SupplierNumber { get; set; } = "";
        public string EAN { get; set; } = "";
        public double Price { get; set; }
        public double PseudoPrice { get; set; }
        public double Tax { get; set; }
        public bool Active { get; set; }
        public bool Highlight { get; set; }
        public bool LastStock { get; set; }
        public int InStock { get; set; }
        public bool ShippingFree { get; set; }
        public string ShippingTime { get; set; } = "";
        public int Quantity { get; set; }
        public string Image { get; set; } = "";
        public string Url { get; set; } = "";

        public string PriceFormatted { get => String.Format("{0:N2}", Price); }
        public string PseudoPriceFormatted { get => String.Format("{0:N2}", PseudoPrice); }
        public string TaxFormatted { get => String.Format("{0:N0} %", Tax); }
        public string QuantityFormatted { get => String.Format("{0:N0} x", Quantity); }

        /// <summary>
        /// Inactive articles are shown in gray.
        /// </summary>
        public Color ArticleColor { get => Active ? Color.FromHex(Settings.colorText) : Color.Gray; }

        public void CopyFrom(Article other)
        {
            ArticleId = other.ArticleId;
            ArticleNumber = other.ArticleNumber;
            ArticleName = other.ArticleName;
            SupplierNumber = other.SupplierNumber;
            EAN = other.EAN;
            Price = other.Price;
            PseudoPrice = other.PseudoPrice;
            Tax = other.Tax;
            Active = other.Active;
            Highlight = other.Highlight;
            LastStock = other.LastStock;
            InStock = other.InStock;
            ShippingFree = other.ShippingFree;
            ShippingTime = other.ShippingTime;
            Quantity = other.Quantity;
            Image = other.Image;
            Url = other.Url;
        }
    }

    /// <summary>
    /// API response holding a list of articles, empty rather than null by default.
    /// </summary>
    public class ArticleData : ApiResponse
    {
        public List<Article> Data { get; set; }

        public ArticleData() : base()
        {
            Data = new List<Article>();
        }
    }
}
