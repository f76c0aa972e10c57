/*
 * One pie chart slice: a label, a numeric value and tooltip text.
 */
namespace ShopManager
{
    public class PieData
    {
        public string Label {get; set; } = "";
        public float Value { get; set; }
        public string Tooltip { get; set; } = "";
    }
}
