/*
 * Statistics response for one shop: a success flag, version and shop identity strings, the
 * StatsData figures and the requested date range. RangeText turns the interval keyword into a
 * localized heading for the totals.
 */
using System;

namespace ShopManager
{
    public class ShopStats
    {
        /// <summary>
        /// ShopsViewModel treats 0 as a failure and 1 as success. Any other value is neither
        /// reported nor stored.
        /// </summary>
        public int Success { get; set; }
        public string ApiVersion { get; set; } = "";
        public string PluginVersion { get; set; } = "";
        public string Version { get; set; } = "";
        public string Revision { get; set; } = "";
        public string Shopname { get; set; } = "";
        public string Shoptitle { get; set; } = "";
        public string Shophost { get; set; } = "";
        public StatsData Statistics { get; set; } = new StatsData();
        public string DateInterval { get; set; } = "";
        /// <summary>
        /// DateFrom and DateTo start at DateTime.MinValue until the response fills them.
        /// </summary>
        public DateTime DateFrom { get; set; } = DateTime.MinValue;
        public DateTime DateTo { get; set; } = DateTime.MinValue;
        public string TimeZone { get; set; } = "";

        /// <summary>
        /// Each interval keyword maps to a fixed span label; for example, "week" selects the
        /// eight-weeks key. An unknown, empty or differently cased interval falls back to the plain
        /// "Summen" key.
        /// </summary>
        public string RangeText { get => DateInterval switch
        {
            "day" => L10nExtension.L10n("Summen 7 Tage", ""),
            "week" => L10nExtension.L10n("Summen 8 Wochen", ""),
            "month" => L10nExtension.L10n("Summen 12 Monate", ""),
            "year" => L10nExtension.L10n("Summen 5 Jahre", ""),
            _ => L10nExtension.L10n("Summen", ""),
        }; }
        public override string ToString()
        {
            return $"[ShopStats: ApiVersion={ApiVersion}, PluginVersion={PluginVersion}, Revision={Revision}, Shopname={Shopname}, Shoptitle={Shoptitle}, Shophost={Shophost}, Statistics={Statistics}, DateInterval={DateInterval}, DateFrom={DateFrom}, DateTo={DateTo}, TimeZone={TimeZone}, Success={Success}, RangeText={RangeText}]";
        }
    }
}
