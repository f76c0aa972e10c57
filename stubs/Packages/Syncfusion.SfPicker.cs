// Stand-in for Syncfusion.SfPicker (dialog mode): while IsOpen the device stand-in shows the items by
// DisplayMemberPath above the page; a pick sets SelectedItem and raises SelectionChanged; the default
// footer's OK raises OkButtonClicked and Cancel closes. Only the members the app calls.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode
    {
        Dialog
    }

    public class SelectionChangedEventArgs : EventArgs
    {
    }

    public class SfPicker : View
    {
        public PickerMode PickerMode { get; set; }
        public string HeaderText { get; set; }
        public bool ShowFooter { get; set; }
        public View FooterView { get; set; }
        public string DisplayMemberPath { get; set; }
        public object ItemsSource { get; set; }
        /// <summary>
        /// SelectedItem and IsOpen are plain properties here, so bindings to them never update; in
        /// SfPicker they are bindable.
        /// </summary>
        public object SelectedItem { get; set; }
        public bool IsOpen { get; set; }

        public Color SelectedItemTextColor { get; set; }
        public Color UnSelectedItemTextColor { get; set; }
        public Color ColumnHeaderTextColor { get; set; }
        public Color SelectionBackgroundColor { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color HeaderTextColor { get; set; }
        public Color OKButtonBackgroundColor { get; set; }
        public Color OKButtonTextColor { get; set; }
        public Color CancelButtonBackgroundColor { get; set; }
        public Color CancelButtonTextColor { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;

        internal IList Items => (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();

        internal string TextOf(object item)
        {
            if (item == null || string.IsNullOrEmpty(DisplayMemberPath)) return item?.ToString();
            return item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
        }

        internal void Pick(object item)
        {
            SelectedItem = item;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        internal void PressOk()
        {
            OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs());
        }

        internal void PressCancel()
        {
            IsOpen = false;
        }
    }
}
