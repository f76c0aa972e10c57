/*
 * Builds the flyout menu of a FlyoutPage: a pull-to-refresh list of shops bound to a
 * ShopsViewModel, plus buttons for adding a shop, the overview, feedback, info and settings.
 * Choosing a shop, or receiving a MessagingCenter message with a MsgShop sender, replaces the root
 * page's Detail with a new NavigationPage and closes the flyout. The constructor stores the root
 * page and sets the binding context before building the screen and subscribing, because the
 * bindings and handlers read both. Firebase push events are passed to ProcessNotification, which
 * opens a modal message page when the payload carries a body.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;
using Realms;
using Plugin.FirebasePushNotification;

namespace ShopManager
{
    public class MenuPage : BaseContentPage
    { 
        private ListView _shopList;

        private Button _btnAdd;
        private Button _btnOverview;
        private ImageButton _btnFeedback;
        private ImageButton _btnInfo;

        /// <summary>
        /// The FlyoutPage this menu belongs to; navigation handlers replace its Detail and set
        /// IsPresented to open or close the menu.
        /// </summary>
        private FlyoutPage _rootPage;
        private ToolbarItem _btnSettings;

        public MenuPage(FlyoutPage rootPage)
        {
            _rootPage = rootPage;
            Title = "Shopmanager".L10n();
            // The view model gets this page's Navigation and the root page, and it is set before
            // InitScreen so that the Shops, AddShopCommand and HasMultipleShops bindings resolve,
            // and so the message handlers can cast BindingContext back to ShopsViewModel.
            BindingContext = new ShopsViewModel { Navigation = this.Navigation, RootPage = _rootPage };

            InitScreen();
            SubscribeMessages();
        }

        private void InitScreen()
        {
            // toolbar
            _btnSettings = new ToolbarItem()
            {
                IconImageSource = "icon_settings",
                Command = new Command(() =>
                {
                    // Settings open modally on this page's navigation, so the current detail page
                    // stays as it is.
                    ShowSettings();
                })
            };
            ToolbarItems.Add(_btnSettings);

            // shop list
            var template = new DataTemplate(() =>
            {
                // The factory runs only when the list creates rows, after _shopList has been
                // assigned below, so each cell receives the list itself.
                var cell = new ShopCell(_shopList);
                return cell;
            });
            // Cells bind to GetTitle, GetName, Type, TurnoverCurrency and Orders on each ShopConfig in
            // the Shops list.
            template.SetBinding(ShopCell.TextProperty, "GetTitle");
            template.SetBinding(ShopCell.DetailProperty, "GetName");
            template.SetBinding(ShopCell.TypeProperty, "Type");
            template.SetBinding(ShopCell.RightProperty, "TurnoverCurrency");
            template.SetBinding(ShopCell.RightDetailProperty, "Orders");

            // Pulling down runs RefreshShops with this list.
            _shopList = new ListView()
            {
                BackgroundColor = Color.FromHex(Settings.colorBackgroundListLight),
                RowHeight = 65,
                ItemTemplate = template,
                IsPullToRefreshEnabled = true,
                RefreshCommand = new Command(() => RefreshShops(_shopList))
            };
		
            _shopList.ItemsSource = null;
            _shopList.ItemSelected += OnItemSelected;
            // Rows come from the view model's Shops; a tap goes to OnItemSelected.
            _shopList.SetBinding(ListView.ItemsSourceProperty, "Shops");

            // add shop button
            _btnAdd = new Button
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Shop hinzufügen".L10n(),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorAccent),
                BorderWidth = 0,
                Padding = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.FromHex(Settings.colorBackgroundButton)
            };
            // The button runs the view model's AddShopCommand, while the "addshop" message calls
            // AddShop on the same view model directly.
            _btnAdd.SetBinding(Button.CommandProperty, "AddShopCommand");

            // feedback button
            _btnFeedback = new ImageButton
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(10, 0, 10, 0),
                Source = "icon_feedback",
                BackgroundColor = Color.FromHex(Settings.colorBackgroundButton),
                Command = new Command(() => {
                    // Opens the support page outside the app through Launcher; the returned task
                    // is not awaited.
                    Launcher.OpenAsync(new Uri("https://plugins.vendor.example/support/P01408"));
                })
            };

            // info button
            _btnInfo = new ImageButton
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(0, 0, 5, 0),
                Source = "icon_info",
                BackgroundColor = Color.FromHex(Settings.colorBackgroundButton),
                Command = new Command(() => {
                    // ShowPage first pops the menu's navigation stack to its root and then makes
                    // the info page the new detail.
                    ShowPage(new InfoPage());
                })
            };

            // overview button
            _btnOverview = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                Text = "Gesamtübersicht".L10n(),
                BorderColor = Color.FromHex(Settings.colorBorder),
                BackgroundColor = Color.FromHex(Settings.colorBackgroundButton),
                TextColor = Color.FromHex(Settings.colorPrimary),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 50,
                Margin = new Thickness(10, 10),
                Command = new Command<object>(obj => {
                    ShowPage(new OverviewPage());
                })
            };
            // The overview button is shown only while the view model reports more than one shop.
            _btnOverview.SetBinding(Button.IsVisibleProperty, "HasMultipleShops");

            var layout2 = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 10),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // From top to bottom: the overview button, the shop list, and then the horizontal bar
            // with the add, feedback and info buttons.
            layout2.Children.Add(_btnOverview);
            layout2.Children.Add(_shopList);

            var layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0, 10, 0)
            };
            layout.Children.Add(_btnAdd);
            layout.Children.Add(_btnFeedback);
            layout.Children.Add(_btnInfo);

            layout2.Children.Add(layout);

            Content = layout2;
        }

        private void SubscribeMessages()
        {
            // Flips the flyout between open and closed.
            MessagingCenter.Subscribe<MsgShop>(this, "toggleslider", (sender) => {
                _rootPage.IsPresented = !_rootPage.IsPresented;
            });

            MessagingCenter.Subscribe<MsgShop>(this, "addshop", (sender) => {
                (BindingContext as ShopsViewModel).AddShop();
            });

            MessagingCenter.Subscribe<MsgShop>(this, "adddemoshop", (sender) => {
                (BindingContext as ShopsViewModel).AddDemoShop();
            });

            MessagingCenter.Subscribe<MsgShop>(this, "shopdeleted", (sender) => {
                // NOTE: Xamarin bug - reset items source when item is deleted, 
                // because ListView otherwise gets other items, when empty cell is tapped
                var save_src = _shopList.ItemsSource;
                // The same source object is detached and then reattached, so the list rebuilds its
                // rows. Meanwhile the detail switches to a statistics page for a new, empty
                // ShopConfig.
                _shopList.ItemsSource = null;
                _rootPage.IsPresented = false;
                _rootPage.Detail = new NavigationPage(new StatisticsPage(new ShopConfig()));
                _shopList.ItemsSource = save_src;
                
                // Push topics are subscribed again once the shops have changed.
                Api.SubscribeToFirTopics();
            });

            MessagingCenter.Subscribe<MsgShop>(this, "shopedited", (sender) => {
                this.ShowShop(sender.shop);
                _rootPage.IsPresented = false;
                Api.SubscribeToFirTopics();
            });

            MessagingCenter.Subscribe<MsgShop>(this, "showshop", (sender) => {
                this.ShowShop(sender.shop);
                _rootPage.IsPresented = false;
            });

            // The payload is a shop host string. The loop checks every shop, so if several shops
            // share a host, the last one wins. With no match, shop stays null and ShowShop returns
            // without changing anything.
            MessagingCenter.Subscribe<MsgShop, string>(this, "show", (sender, shopHost) => {
                ShopConfig shop = null;

                foreach (ShopConfig shopItem in (BindingContext as ShopsViewModel).Shops) {
                    if (shopItem.Shophost == shopHost)
                        shop = shopItem;
                }
                this.ShowShop(shop);
            });

            // MARK: Push Notifications
            Api.SubscribeToFirTopics();
            // Token refreshes are only logged.
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                System.Console.WriteLine("*** token refreshed");
            };
            // Both a received and an opened notification go through ProcessNotification. When the
            // payload is logged, the value under the apikey key is replaced with "***".
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                ProcessNotification(p.Data);

                System.Console.WriteLine("*** Received");

                foreach (var data in p.Data)
                {
                    System.Console.WriteLine($"{data.Key} : {(data.Key == "gcm.notification.apikey" ? "***" : data.Value)}");
                }
            };
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                System.Console.WriteLine("*** Opened");

                ProcessNotification(p.Data);

                foreach (var data in p.Data)
                {
                    System.Console.WriteLine($"{data.Key} : {(data.Key == "gcm.notification.apikey" ? "***" : data.Value)}");
                }

                // The identifier is logged only when the notification carries a non-empty one.
                if (!string.IsNullOrEmpty(p.Identifier))
                {
                    System.Console.WriteLine("ActionId: " + p.Identifier);
                }
            };
            CrossFirebasePushNotification.Current.OnNotificationError += (object source, FirebasePushNotificationErrorEventArgs e) =>
            {
                System.Console.WriteLine("*** Error " + e.Message);
            };

        }

        /// <summary>
        /// Reads fixed keys from the push payload; any missing key keeps its default, which is type
        /// Api.NOTIFICATION_MSG and empty strings. The aps.alert.* keys win over plain title and
        /// body. For example, {"body":"Hi"} with no title opens a MessagePage with type
        /// NOTIFICATION_MSG, the localized "Message" title and the text "Hi". If there is no body
        /// at all, nothing is shown.
        /// </summary>
        private void ProcessNotification(IDictionary<string, object> data) 
        {
            // message type
            int type = Api.NOTIFICATION_MSG;
            if (data.ContainsKey("gcm.notification.type")) {
                // The value is cast to string and parsed as a 16-bit integer.
                type = Int16.Parse((string)data["gcm.notification.type"]);
            }

            // API key
            string apikey = "";
            if (data.ContainsKey("gcm.notification.apikey")) {
                apikey = (string)data["gcm.notification.apikey"];
            }

            // link title
            string linktitle = "";
            if (data.ContainsKey("gcm.notification.linktitle")) {
                linktitle = (string)data["gcm.notification.linktitle"];
            }
            // link url
            string linkurl = "";
            if (data.ContainsKey("gcm.notification.linkurl")) {
                linkurl = (string)data["gcm.notification.linkurl"];
            }

            // title and message
            string title = "";
            string message = "";

            if (data.ContainsKey("aps.alert.title")) {
                title = (string)data["aps.alert.title"];
            }
            else if (data.ContainsKey("title")) {
                title = (string)data["title"];
            }
                
            if (data.ContainsKey("aps.alert.body")) {
                message = (string)data["aps.alert.body"];
            }
            else if (data.ContainsKey("body")) {
                message = (string)data["body"];
            }                

            if (message != "")
            {
                // The modal is pushed on this menu page's navigation and is not awaited.
                this.Navigation.PushModalAsync(new MessagePage(type, !string.IsNullOrEmpty(title) ? title : "Message".L10n(),
                    message, apikey, linktitle, linkurl));
            }
        }

        /// <summary>
        /// Makes the given shop current and shows it as the detail. A null shop is ignored. The
        /// shop name is saved to Settings.LastShop, which RootPage reads at startup to restore the
        /// shop. Any exception from that save is swallowed, so navigation still goes ahead.
        /// IsEventsShop decides between an EventsPage and a StatisticsPage.
        /// </summary>
        private void ShowShop(ShopConfig shop)
        {
            if (shop == null) return;

            Api.CurrentShop = shop;

            try
            {
                Settings.LastShop = shop.Shopname;
            }
            catch (Exception e)
            {
            }

            if (shop.IsEventsShop)
            {
                _rootPage.Detail = new NavigationPage(new EventsPage(shop));
            }
            else
            {
                _rootPage.Detail = new NavigationPage(new StatisticsPage(shop));
            }

            _rootPage.IsPresented = false;
        }

        // select shop
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end raises ItemSelected again with a null item; these
            // checks stop that second call from doing anything. Clearing the selection also lets
            // the same row be tapped again.
            if (e == null) return;
            if (e.SelectedItem == null) return;

            ShopConfig shop = (ShopConfig)e.SelectedItem;

            ShowShop(shop);

            (sender as ListView).SelectedItem = null;
        }

        /// <summary>
        /// The view model refreshes the shops using the list. Setting BindingContext to null and
        /// then back again makes every binding on this page be applied again, including Shops as
        /// the list's ItemsSource.
        /// </summary>
        private void RefreshShops(ListView list)
        {
            if (list == null)
                return;

            (BindingContext as ShopsViewModel).RefreshShops(list);

            // set datasource again - otherwise datasource will be corrupted
            var context = BindingContext;
            BindingContext = null;
            BindingContext = context;
        }

        /// <summary>
        /// Async void, so callers continue before it finishes. Popping to the root removes any
        /// pages pushed onto the menu's own navigation stack before the detail is replaced and the
        /// flyout closes.
        /// </summary>
        private async void ShowPage(Page page)
        {
            await Navigation.PopToRootAsync();
            _rootPage.Detail = new NavigationPage(page);
            _rootPage.IsPresented = false;
        }

        // settings
        private void ShowSettings()
        {
            // Not awaited; the modal settings page sits on top of the whole flyout.
            Navigation.PushModalAsync(new SettingsPage());
        }
    }
}
