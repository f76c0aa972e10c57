// Stand-in for Syncfusion.SfNumericUpDown: a number field whose Value binds two-way; the device
// stand-in sets it with `type`. Only the members the app calls.
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public class SfNumericUpDown : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay);

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public FontAttributes FontAttribute { get; set; }
        public double FontSize { get; set; }
        public Color TextColor { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public int MaximumDecimalDigits { get; set; }
        public bool EnableGroupSeparator { get; set; }
    }
}
