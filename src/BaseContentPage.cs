using Android.App;
using Android.Content.PM;
using Android.OS;
using static Android.Views.View;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using FFImageLoading.Views;
using Android.Graphics;
using Color = Xamarin.Forms.Color;

namespace ShopManager
{
    public class BaseContentPage : Xamarin.Forms.ContentPage
    {
        public BaseContentPage()
        {
            // Only applies on iOS, where it keeps content clear of the notch and home bar.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            // Every derived page starts with the shared background color.
            this.BackgroundColor = Color.FromHex(Settings.colorBackground);
        }
    }
}
