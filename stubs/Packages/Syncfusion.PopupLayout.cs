// Stand-in for Syncfusion.SfPopupLayout: Show opens a modal popup above the page, shown by the device
// stand-in with its header, ContentTemplate's content and the accept and decline buttons, which run
// their commands and close it. Only the members the app calls.
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AutoSizeMode { Height }
    public enum AppearanceMode { TwoButton }

    public class PopupStyle
    {
        public Color AcceptButtonBackgroundColor { get; set; }
        public Color AcceptButtonTextColor { get; set; }
    }

    public class PopupView
    {
        public AutoSizeMode AutoSizeMode { get; set; }
        public string HeaderTitle { get; set; }
        public bool ShowFooter { get; set; } = true;
        public DataTemplate ContentTemplate { get; set; }
        public AppearanceMode AppearanceMode { get; set; }
        public bool ShowCloseButton { get; set; } = true;
        public string AcceptButtonText { get; set; } = "ACCEPT";
        public string DeclineButtonText { get; set; } = "DECLINE";
        public PopupStyle PopupStyle { get; } = new PopupStyle();
        public ICommand AcceptCommand { get; set; }
        public ICommand DeclineCommand { get; set; }
    }

    public class SfPopupLayout
    {
        /// <summary>Popups that are showing, oldest first.</summary>
        internal static readonly List<SfPopupLayout> Open = new List<SfPopupLayout>();

        internal View Content;

        public bool StaysOpen { get; set; }
        public PopupView PopupView { get; } = new PopupView();

        public void Show()
        {
            Content = (View)PopupView.ContentTemplate?.CreateContent();
            Open.Add(this);
        }

        internal void Accept()
        {
            Open.Remove(this);
            PopupView.AcceptCommand?.Execute(null);
        }

        internal void Decline()
        {
            Open.Remove(this);
            PopupView.DeclineCommand?.Execute(null);
        }
    }
}
