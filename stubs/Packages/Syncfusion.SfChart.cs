// Stand-in for Syncfusion.SfChart: a chart view that keeps its title and series; the device stand-in
// prints each visible series' points. Only the members the app calls.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum ChartOrientation { Vertical }
    public enum ChartLegendOverflowMode { Scroll }
    public enum ChartColorPalette { Custom }
    public enum CircularSeriesDataMarkerPosition { Inside }
    public enum LabelContent { YValue }
    public enum DataMarkerLabelPosition { Auto, Inner }

    public class ChartTitle
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Color TextColor { get; set; }
    }

    public class ChartLegendLabelStyle
    {
        public double FontSize { get; set; }
    }

    public class ChartLegend
    {
        public ChartLegendLabelStyle LabelStyle { get; } = new ChartLegendLabelStyle();
        public ChartOrientation Orientation { get; set; }
        public ChartLegendOverflowMode OverflowMode { get; set; }
    }

    public class ChartAxisTitle
    {
        public double FontSize { get; set; }
    }

    public class ChartAxis
    {
        public ChartAxisTitle Title { get; } = new ChartAxisTitle();
    }

    public class CategoryAxis : ChartAxis
    {
        public double Interval { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
    }

    public class ChartDataPoint
    {
        public ChartDataPoint(object xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public object XValue { get; set; }
        public double YValue { get; set; }
    }

    public class ChartColorModel
    {
        public ChartColorPalette Palette { get; set; }
        public List<Color> CustomBrushes { get; set; } = new List<Color>();
    }

    public class ChartDataMarkerLabelStyle
    {
        public string LabelFormat { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Color TextColor { get; set; }
        public Thickness Margin { get; set; }
        public double Angle { get; set; }
        public DataMarkerLabelPosition LabelPosition { get; set; }
        public Color BackgroundColor { get; set; }
    }

    public class ChartDataMarker
    {
        public LabelContent LabelContent { get; set; }
        public ChartDataMarkerLabelStyle LabelStyle { get; } = new ChartDataMarkerLabelStyle();
        public bool ShowLabel { get; set; } = true;
    }

    /// <summary>
    /// Style, animation, tooltip and selection settings are only stored here; SfChart applies them
    /// when it draws.
    /// </summary>
    public abstract class ChartSeries
    {
        public object ItemsSource { get; set; }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool EnableTooltip { get; set; }
        public bool EnableAnimation { get; set; }
        public double AnimationDuration { get; set; }
        public bool EnableDataPointSelection { get; set; }
        public DataTemplate TooltipTemplate { get; set; }
        public ChartColorModel ColorModel { get; } = new ChartColorModel();
        public ChartDataMarker DataMarker { get; set; }
        public Color Color { get; set; }

        /// <summary>The (x, y) points of ItemsSource, read from ChartDataPoint or the binding paths.</summary>
        internal IEnumerable<KeyValuePair<object, double>> Points()
        {
            foreach (var item in (ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                if (item is ChartDataPoint point)
                    yield return new KeyValuePair<object, double>(point.XValue, point.YValue);
                else
                    yield return new KeyValuePair<object, double>(item.GetType().GetProperty(XBindingPath)?.GetValue(item),
                        System.Convert.ToDouble(item.GetType().GetProperty(YBindingPath)?.GetValue(item)));
            }
        }
    }

    public class StackingColumnSeries : ChartSeries
    {
        public string GroupingLabel { get; set; }
        public Color StrokeColor { get; set; }
        public Color SelectedDataPointColor { get; set; }
    }

    public class LineSeries : ChartSeries
    {
    }

    public class PieSeries : ChartSeries
    {
        public bool ExplodeOnTouch { get; set; }
        public bool EnableSmartLabels { get; set; }
        public CircularSeriesDataMarkerPosition DataMarkerPosition { get; set; }
    }

    public class ChartBehavior
    {
    }

    public class ChartTooltipBehavior : ChartBehavior
    {
        public float FontSize { get; set; }
        public string FontFamily { get; set; }
        public Thickness Margin { get; set; }
        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }
        public Color BorderColor { get; set; }
        public string LabelFormat { get; set; }
    }

    public class SfChart : View
    {
        public ChartTitle Title { get; } = new ChartTitle();
        public ChartLegend Legend { get; set; }
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();
        public ObservableCollection<ChartBehavior> ChartBehaviors { get; } = new ObservableCollection<ChartBehavior>();
    }
}
