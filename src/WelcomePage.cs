/*
 * Shows the locked start screen of the app inside a FlyoutPage and unlocks it. Authenticate asks
 * for a fingerprint or a device fallback check when Settings.UseTouchId is set, and
 * SetAuthenticated then enables the flyout menu and swaps the root page's Detail for an events or
 * statistics page of Api.CurrentShop. CheckForUpdate separately offers a store update when a newer
 * version exists, or otherwise counts app openings and requests a store review at one fixed count.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace ShopManager
{
    public class WelcomePage : BaseContentPage
    {
        /// <summary>
        /// This is the FlyoutPage whose menu this page locks and whose Detail it replaces once the
        /// user is unlocked.
        /// </summary>
        FlyoutPage _rootPage;
        Label _lblWelcome;
        Label _lblLanridor;
        ImageButton _imgLanridor;
        ImageButton _btnAuthenticate;

        public WelcomePage(FlyoutPage rootPage)
        {
            _rootPage = rootPage;

            Title = "Shopmanager".L10n();
            InitScreen();

        }


        void InitScreen()
        {
            _lblWelcome = new Label()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(Settings.colorText),
                Text = "msg.welcome".L10n(),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
            };


            // The fingerprint button runs Authenticate again, which is the way to retry after a
            // cancelled or failed check.
            _btnAuthenticate = new ImageButton()
            {
                Margin = new Thickness(0, 20, 0, 50),
                VerticalOptions = LayoutOptions.Center,
                Source = "icon_fingerprint",
                BackgroundColor = Color.Transparent,
                WidthRequest = 40,
                HeightRequest = 40,
                Command = new Command((object obj) =>
                {
                    Authenticate();
                })
            };

            // The label and the logo open the same localized URL; the task from Launcher.OpenAsync
            // is not awaited, so a failure to open it is not reported here.
            _lblLanridor = new Label()
            {
                Margin = new Thickness(0, 10, 0, 0),
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "msg.lanridor".L10n(),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorText),
                GestureRecognizers = {
                    new TapGestureRecognizer
                    {
                        Command = new Command (() => 
                        {
                            Launcher.OpenAsync(new Uri("url.lanridor".L10n()));
                        })
                    }
                }
            };

            _imgLanridor = new ImageButton()
            {
                Margin = new Thickness(0, 10, 0, 0),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                Source = "lanridor.png",
                Command = new Command(() => 
                {
                    Launcher.OpenAsync(new Uri("url.lanridor".L10n()));
                })
            };

            // each child has it's Layout properties
            var sl = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 30, 5, 20),
                Children = {
                    _lblWelcome,
                    _btnAuthenticate,
                    _lblLanridor,
                    _imgLanridor
                }
            };

            // and set the content to this view
            this.Content = sl;
        }


        /// <summary>
        /// Does nothing without internet access. A failed version lookup is swallowed and counted
        /// as being on the latest version, so it falls through to the open counter.
        /// </summary>
        public async void CheckForUpdate ()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isLatest = true;

                try
                {
                    isLatest = await Plugin.LatestVersion.CrossLatestVersion.Current.IsUsingLatestVersion();
                }
                catch (Exception)
                {

                }
                if (!isLatest)
                {
                    // Asked through the root page: Authenticate may already have replaced this page as the
                    // detail, and a page that is not shown never displays its alerts.
                    bool answer = await _rootPage.DisplayAlert("New Version".L10n(), "msg.updatenow".L10n(), "Yes".L10n(), "No".L10n());
                    if (answer)
                    {
                        await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
                    }
                }
                else
                {
                    // OpenCount only grows on runs where the check found no newer version. The
                    // review request fires only when the count equals Api.OPENCOUNT_RATING
                    // exactly, so once the counter passes that value no further request is made
                    // here.
                    Settings.OpenCount++;

                    if (Settings.OpenCount == Api.OPENCOUNT_RATING)
                    {
                        await Plugin.StoreReview.CrossStoreReview.Current.RequestReview(false);
                    }
                }
            }
        }



        /// <summary>
        /// Unlocks at once when the fingerprint setting is off. Otherwise it locks the flyout and
        /// then unlocks when the device has no usable biometrics, when the user authenticates, or
        /// when the result reports NotAvailable. A cancelled or failed check leaves the page locked
        /// until the button is pressed again.
        /// </summary>
        public async void Authenticate()
        {
            if (!Settings.UseTouchId)
            {
                SetAuthenticated(true);
                return;
            }

            // Locking before the await keeps the menu hidden for the whole time the system prompt
            // is open.
            SetAuthenticated(false);

            var available = await Plugin.Fingerprint.CrossFingerprint.Current.GetAvailabilityAsync(true);

            if(available == Plugin.Fingerprint.Abstractions.FingerprintAvailability.Available)
            {
                // AllowAlternativeAuthentication lets the user fall back to the device's own
                // unlock method, such as a PIN.
                var request = new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration("Bitte authentifizieren Sie sich!".L10n(), "Um die App zu entsperren.".L10n())
                {
                    AllowAlternativeAuthentication = true
                };
                var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(request);

                if (result.Authenticated || result.Status == Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.NotAvailable)
                {
                    SetAuthenticated(true);
                }

            }
            else
            {
                SetAuthenticated(true);
            }
        }



        /// <summary>
        /// The flyout menu is enabled and shown only when ok is true. Each successful call builds a
        /// new NavigationPage, replacing the previous detail page and its navigation stack, and
        /// IsEventsShop chooses between the events page and the statistics page.
        /// </summary>
        void SetAuthenticated(bool ok)
        {
            _rootPage.Flyout.IsEnabled = ok;
            _rootPage.Flyout.IsVisible = ok;

            if (ok)
            {
                if (Api.CurrentShop.IsEventsShop)
                {
                    _rootPage.Detail = new NavigationPage(new EventsPage(Api.CurrentShop));
                }
                else
                {
                    _rootPage.Detail = new NavigationPage(new StatisticsPage(Api.CurrentShop));
                }
            }
        }
    }
}
