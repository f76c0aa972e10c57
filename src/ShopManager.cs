/*
 * Starts the application and supplies page helpers. App sets the thread culture from the locale
 * service and starts version tracking. It keeps the stored AppTheme in step with the system theme
 * at startup, on resume and whenever the theme changes, and reports resume and URL requests
 * through MessagingCenter. Extensions adds Page methods that show toasts and build small header,
 * label and input rows, coloured from the Settings palette as it stands when each view is built.
 */
using System;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Globalization;
using System.Runtime.CompilerServices;
using RestSharp;
using ShopManager;
using Plugin.Toasts;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ShopManager
{
    public class App : Application
    {
        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }

        public App()
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("{SYNCFUSION_LICENSE_KEY}");
            // Makes the device locale the default formatting culture for threads that have not set
            // their own.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CreateSpecificCulture(L10n.Locale());

            // Track must run before the VersionTracking reads in GetAppVersion and
            // GetAppVersionNumber.
            VersionTracking.Track();

            // Records the new system theme in Settings.AppTheme; the Settings palette is not
            // rebuilt here.
            Xamarin.Forms.Application.Current.RequestedThemeChanged += (s, a) => {
                SetTheme();
            };

            MainPage = new RootPage();
        }

        public static string GetAppVersion()
        {
            // Joins version and build, so version "2.1" and build "57" give "2.1 / 57".
            return VersionTracking.CurrentVersion + " / " + VersionTracking.CurrentBuild;
        }

        public static string GetAppVersionNumber()
        {
            return VersionTracking.CurrentVersion;
        }

        protected override void OnStart()
        {
            AppCenter.Start("ios={IOS_APP_SECRET};android={ANDROID_APP_SECRET}", typeof(Analytics), typeof(Crashes));
            // Resets the badge to 0 through the platform service; the same call follows every
            // resume.
            DependencyService.Get<ILocale>().SetBadge(0);
            SetTheme();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            // Subscribers to the MsgShop "refresh" message are notified each time the app resumes.
            MessagingCenter.Send<MsgShop>(new MsgShop(), "refresh");
            DependencyService.Get<ILocale>().SetBadge(0);
            SetTheme();           
        }

        public static void OpenUrl(string host)
        {
            // Sends the host as the payload of a MsgShop "show" message; opening it is left to
            // whichever subscriber handles "show".
            MessagingCenter.Send<MsgShop, string>(new MsgShop(), "show", host);
        }


        public void SetTheme()
        {
            // Any theme other than Dark, including Unspecified, is stored as "light".
            Settings.AppTheme = Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark ? "dark" : "light";
        }

    }

    public static class Extensions
    {
        public static void ShowToast(this Page page, string message)
        {       
            // "Hinweis" is passed as a resource key; when no translation exists, L10n returns the
            // key itself as the title.
            page.ShowToast(ToastNotificationType.Info, "Hinweis".L10n(), message, TimeSpan.FromSeconds(3));
        }

        public static void ShowToast(this Page page, Plugin.Toasts.ToastNotificationType type, string title, string message)
        {
            page.ShowToast(type, title, message, TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Both shorter overloads end here with a three-second duration. The method is async void,
        /// so callers cannot await the toast.
        /// </summary>
        public async static void ShowToast(this Page page, Plugin.Toasts.ToastNotificationType type, string title, string message, TimeSpan duration)
        {
            await DependencyService.Get<IToastNotificator>().Notify(type, title, message, duration);
        }

        public static Frame Spacer(this Page page, double height)
        {
            Frame ret = new Frame();

            ret.HasShadow = false;
            // Padding is zero except at the bottom, so Spacer(20) yields Thickness(0, 0, 0, 20). A
            // transparent, shadowless frame shows only the space.
            ret.Padding = new Thickness(0, 0, 0, height);
            ret.BackgroundColor = Color.Transparent;

            return ret;
        }

        public static StackLayout ShopNameView(this Page page, ShopConfig shop, Button additionalItem = null)
        {
            // GET SHOP NAME
            string shopName;

            // Shoptitle is shown when it is neither null nor empty; otherwise Shopname is shown.
            if (shop.Shoptitle != null && shop.Shoptitle != "")
                shopName = shop.Shoptitle;
            else
                shopName = shop.Shopname;

            Image linkImage = new Image
            {
                Margin = new Thickness(10, 0, 0, 0), 
                Source = "icon_link"
            };

            // HEADER VIEW
            StackLayout shopStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 10, 10, 10),
                BackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
                HeightRequest = 30,
                Children =
                {
                    new Image
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        Source = shop.IsEventsShop ? "icon_event" : "icon_shop",
                        WidthRequest = 40,
                    },
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(5, 0, 5, 0),
                        Text = shopName,
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.FromHex(Settings.colorTextInverse),
                    },
                }
            };

            // Children run icon, name, optional additionalItem, then the link icon, so the link
            // icon sits at the end of the row.
            if (additionalItem != null)
            {
                shopStack.Children.Add(additionalItem);
            }

            shopStack.Children.Add(linkImage);

            // GO TO SHOP
            shopStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // A tap on the row returns to the root page with animation; the returned task
                    // is not awaited.
                    page.Navigation.PopToRootAsync(true);             
                })
            });

            // GOTO SHOP WEBSITE
            linkImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // System.Uri throws if Shophost is not a valid absolute URI, and that happens
                    // inside the tap command.
                    Xamarin.Essentials.Launcher.OpenAsync(new System.Uri(shop.Shophost));
                })
            });

            return shopStack;
        }

        public static StackLayout TitleLabel(this Page page, string title, string value)
        {
            StackLayout card = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 10, 10, 0)
            };

            // Only the empty string omits a label; a null title or value still adds one.
            if (title != "")
            {
                card.Children.Add(new Label
                {
                    Text = title,
                    TextColor = Color.FromHex(Settings.colorAccent),
                });
            }

            if (value != "")
            {
                card.Children.Add(new Label
                {
                    Text = value,
                    TextColor = Color.FromHex(Settings.colorText)
                });
            }

            return card;
        }

        /// <summary>
        /// Stacks the title above the caller's label, using titleSize for the title font; a null
        /// label leaves only the title.
        /// </summary>
        public static StackLayout TitleLabel(this Page page, string title, Label value, float titleSize = 12f)
        {
            StackLayout card = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 10, 0)
            };

            if (title != "")
            {
                card.Children.Add(new Label
                {
                    Text = title,
                    FontSize = titleSize,
                    TextColor = Color.FromHex(Settings.colorAccent),
                });
            }

            if (value != null)
            {
                card.Children.Add(value);
            }

            return card;
        }

        public static StackLayout TitleInput(this Page page, string title, View value, float titleSize = 12f)
        {
            StackLayout card = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 10, 0)
            };

            if (title != "")
            {
                card.Children.Add(new Label
                {
                    Text = title,
                    FontSize = titleSize,
                    TextColor = Color.FromHex(Settings.colorAccent),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                });
            }

            if (value != null)
            {
                // Overwrites the caller's HorizontalOptions so the input is pushed to the right
                // end of the row, opposite the title.
                value.HorizontalOptions = LayoutOptions.EndAndExpand;
                card.Children.Add(value);
            }

            return card;
        }
    
        /// <summary>
        /// Wraps a single view in a vertical stack that carries the given padding, so the view
        /// itself keeps its own layout settings.
        /// </summary>
        public static StackLayout WithPadding(this Page page, View view, Thickness padding)
        {
            StackLayout card = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = padding
            };

            card.Children.Add(view);

            return card;
        }

    }
}
