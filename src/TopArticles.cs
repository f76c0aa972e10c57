/*
 * Defines one ranked article row and the API reply that carries a list of them, with formatted
 * strings for display.
 */
using System;
namespace ShopManager
{
    public class TopArticle
    {
        public int Pos { get; set; }
        public string ArticleNumber { get; set; }
        public string ArticleName { get; set; }
        public float Price { get; set; }
        public float TotalCount { get; set; }
        public float TotalAmount { get; set; }
        public string Image { get; set; } = "";
        public string Url { get; set; } = "";

        public TopArticle()
        {
            Pos = 0;
            ArticleNumber = "";
            ArticleName = "";
            Price = 0;
            TotalCount = 0;
            TotalAmount = 0;
            Image = "";
            Url = "";
        }


        /// <summary>
        /// N0 formats with group separators and no decimals using the current culture, rounding the
        /// float; for example, 1234.6 gives "1,235" in an English culture.
        /// </summary>
        public string TotalCountFormatted { get { return String.Format("{0:N0}", TotalCount); } }
        public string TotalAmountFormatted { get { return String.Format("{0:N0}", TotalAmount); } }


        public override string ToString()
        {
            return string.Format("[TopArticle: Pos={0}, ArticleNumber={1}, ArticleName={2}, TotalCount={3}, TotalAmount={4}, Image={5}, TotalCountFormatted={6}, TotalAmountFormatted={7}]", Pos, ArticleNumber, ArticleName, TotalCount, TotalAmount, Image, TotalCountFormatted, TotalAmountFormatted);
        }
    }


    public class TopArticleData : ApiResponse
    {
        public System.Collections.Generic.List<TopArticle> Data { get; set; }

        public TopArticleData() : base()
        {
            // Data starts as an empty list, so code that reads it can iterate even when a reply
            // leaves it unset.
            Data = new System.Collections.Generic.List<TopArticle>();
        }


        public override string ToString()
        {
            // Formatting a List directly prints its type name, not the articles inside it.
            return string.Format("[TopArticleData: Articles={0}]", Data);
        }
    }
}
