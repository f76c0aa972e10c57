/*
 * Sets up the app's flyout shell: the MenuPage inside a styled NavigationPage becomes the popover
 * flyout. Api.CurrentShop is restored from the Realm shop whose name matches Settings.LastShop. A
 * WelcomePage is then shown as the detail, and its Authenticate and CheckForUpdate are called.
 */
using Xamarin.Forms;
using Realms;
using System;
using System.Linq;
using Syncfusion.SfPicker.XForms;
using Xamarin.Essentials;

namespace ShopManager
{
    public class RootPage : FlyoutPage
    {
        public RootPage()
        {
            Title = "Shopmanager".L10n();
            Page page = new NavigationPage(new MenuPage(this)) { Title = "Shopmanager".L10n(), BackgroundColor = Color.FromHex(Settings.colorBackground), BarBackgroundColor = Color.FromHex(Settings.colorBackground), BarTextColor = Color.FromHex(Settings.colorAccent), IconImageSource = "icon_menu.png" };
            Flyout = page;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage.SetPrefersLargeTitles(Flyout, true);
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;

            // last shop
            var lastShop = Settings.LastShop;
            try {
                     // First throws when no shop has the saved name; the exception is caught, and
                     // CurrentShop is then left unchanged.
                     Api.CurrentShop = Api.DB.All<ShopConfig>().Where(s => s.Shopname == lastShop).First();
            }
            catch (Exception) {}
            
            var welcome = new WelcomePage(this);

            Detail = new NavigationPage(welcome);
            // The detail is assigned before these calls, so the welcome page is already in place
            // when they start.
            welcome.Authenticate();
            welcome.CheckForUpdate();
        }
    }
}
