// Stand-in for Syncfusion.SfRotator: a carousel whose items' content the device stand-in shows one after
// another. Only the members the app calls.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfRotator.XForms
{
    public enum NavigationStripMode
    {
        Thumbnail,
        Dots
    }

    public enum NavigationStripPosition
    {
        Bottom,
        Right
    }

    public class SfRotatorItem
    {
        public View ItemContent { get; set; }
    }

    public class SfRotator : View
    {
        IEnumerable<SfRotatorItem> _itemsSource;

        public NavigationStripMode NavigationStripMode { get; set; }
        public NavigationStripPosition NavigationStripPosition { get; set; }
        public int SelectedIndex { get; set; }

        public IEnumerable<SfRotatorItem> ItemsSource
        {
            get => _itemsSource;
            set
            {
                _itemsSource = value;
                foreach (var item in value ?? Enumerable.Empty<SfRotatorItem>())
                    item.ItemContent.Parent = this;
            }
        }
    }
}
