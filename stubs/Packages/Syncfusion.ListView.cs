// Stand-in for Syncfusion.SfListView (Syncfusion.ListView.XForms): a list of ItemTemplate cells for
// ItemsSource. SelectionMode keeps its meaning: None selects nothing; a tap in Single mode selects the
// row and raises SelectionChanged with AddedItems. Only the members the app calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        Height,
        DynamicHeight
    }

    public enum SelectionMode
    {
        None,
        Single
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; internal set; }
    }

    public class SfListView : View
    {
        IEnumerable _itemsSource;
        List<ViewCell> _rows = new List<ViewCell>();

        public DataTemplate ItemTemplate { get; set; }
        public double ItemSize { get; set; }
        public AutoFitMode AutoFitMode { get; set; }
        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                _itemsSource = value;
                _rows = new List<ViewCell>();
            }
        }

        /// <summary>One cell per item, made from ItemTemplate when first shown.</summary>
        internal IReadOnlyList<ViewCell> Rows
        {
            get
            {
                var items = _itemsSource?.Cast<object>().ToList() ?? new List<object>();
                for (int i = _rows.Count; i < items.Count; i++)
                {
                    var cell = (ViewCell)ItemTemplate.CreateContent();
                    cell.BindingContext = items[i];
                    cell.Parent = this;
                    _rows.Add(cell);
                }
                return _rows.Take(items.Count).ToList();
            }
        }

        internal void Tap(int index)
        {
            var item = Rows[index].BindingContext;
            if (SelectionMode == SelectionMode.None || SelectedItems.Contains(item))
                return;
            if (SelectionMode == SelectionMode.Single)
                SelectedItems.Clear();
            SelectedItems.Add(item);
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs { AddedItems = new List<object> { item } });
        }
    }
}
