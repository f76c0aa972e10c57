/*
 * Wraps a supplied view in a container that expands to fill its layout and adds bottom padding by
 * platform: 5 on iOS, 20 on Android, none elsewhere.
 */
using Xamarin.Forms;

namespace ShopManager
{
    public class ChartView : ContentView
    {
        public ChartView(View view)
        {
            int bottomPadding;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    bottomPadding = 5;
                    break;
                case Device.Android:
                    bottomPadding = 20;
                    break;
                // Any other platform string lands here, so no bottom padding.
                default:
                    bottomPadding = 0;
                    break;
            }
            // Only the bottom edge is padded.
            this.Padding = new Thickness(0, 0, 0, bottomPadding);
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.MinimumHeightRequest = 10;
            this.Content = view;
        }
    }
}
