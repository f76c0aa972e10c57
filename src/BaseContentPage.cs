/*
 * Base page for the app: each page built on it uses the iOS safe-area inset, so content stays
 * clear of system bars, and paints its background with the shared colour from Settings.
 */
using FFImageLoading.Views;
using Color = Xamarin.Forms.Color;

namespace ShopManager
{
    public class BaseContentPage : Xamarin.Forms.ContentPage
    {
        public BaseContentPage()
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            this.BackgroundColor = Color.FromHex(Settings.colorBackground);
        }
    }
}
