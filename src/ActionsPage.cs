/*
 * Builds a shop's action page: a list of entries that open other pages for the shop, a
 * maintenance-mode switch and an editable shop message, with each change sent through Api. The
 * constructor builds the controls and then starts UpdateShop, which loads the shop's current
 * settings into the shared ShopConfig and the controls. OnAppearing sets the API credentials and
 * leaves the page if that fails. User changes to the switch go from SwMaintenance_Toggled to
 * ToggleMaintenance, while changes made by code set _flagUpdating first so that one Toggled event
 * is ignored. Both write paths refuse the demo shop, ask for a fingerprint when one is available,
 * and restore the earlier state when a change is refused or fails.
 */
using Acr.UserDialogs;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Plugin.Toasts;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShopManager
{
    public class ActionsPage : BaseContentPage
    {
        /// <summary>
        /// The caller's shop object. UpdateShop, SetShopMessage and ToggleMaintenance each pass it
        /// to the UpdateShop method of an API result.
        /// </summary>
        ShopConfig _shop;

        ListView _actionsList;

        Label _lblMaintenance;
        Label _lblShopMessage;
        Label _lblShopMessageText;
        Switch _swMaintenance;
        Button _editShopMessage;

        /// <summary>
        /// The last message known to be stored, so that a refused or failed edit can put the label
        /// back to it.
        /// </summary>
        string _oldShopMessage = "";

        /// <summary>
        /// Set just before code changes the switch, so that the next Toggled event does not start
        /// ToggleMaintenance. SwMaintenance_Toggled clears it after every event.
        /// </summary>
        bool _flagUpdating;

        public ActionsPage(ShopConfig shop)
        {
            _shop = shop;
            Title = $"{L10nExtension.L10n("Shop-Aktionen", "")}";
            InitScreen();
            // UpdateShop is async void and is not awaited, so the constructor returns before the
            // settings arrive, and the controls keep their defaults until then.
            UpdateShop();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A false result means the shop cannot be reached. The page then shows an error and
            // removes itself from the navigation stack with animation.
            if (!Api.SetCredentials(_shop.Shophost, _shop.ApiKey))
            {
                this.ShowToast(ToastNotificationType.Error, L10nExtension.L10n("Achtung", ""), $"Auf den Shop konnte nicht zugegriffen werden. Bitte versuchen Sie es erneut.");
                await Navigation.PopAsync(true);
            }
        }

        /// <summary>
        /// Fetches the shop config by ShopId and lets the response update _shop. It then copies the
        /// maintenance flag and the message into the controls.
        /// </summary>
        async void UpdateShop()
        {
            var res = await Api.getShopConfig(_shop.ShopId);

            res.UpdateShop(_shop);

            // Toggled is raised only when the value actually changes, so the flag is set only when
            // an event will clear it. Setting it with no change would leave it set and swallow the
            // user's next toggle.
            if (_shop.Maintenance != _swMaintenance.IsToggled)
            {
                _flagUpdating = true;
                _swMaintenance.IsToggled = _shop.Maintenance;
            }

            _lblShopMessageText.Text = _shop.Message;
            // This is also the baseline that SetShopMessage restores after a refused or failed
            // edit.
            _oldShopMessage = _shop.Message;
        }

        void InitScreen()
        {
            // Menu

            var menulist = new ObservableCollection<Menu>();

            menulist.Add(new Menu(Menu.MenuType.Menu, L10nExtension.L10n("Bestellungen", ""), "icon_order", typeof(OrdersPage), L10nExtension.L10n("Bestellungen", ""), _shop, null, ""));

            menulist.Add(new Menu(Menu.MenuType.Menu, L10nExtension.L10n("Top Artikel", ""), "icon_article", typeof(TopArticlesPage), L10nExtension.L10n("Top Artikel", ""), _shop, null, ""));

            menulist.Add(new Menu(Menu.MenuType.Menu, L10nExtension.L10n("Top Kunden", ""), "icon_user", typeof(TopCustomersPage), L10nExtension.L10n("Top Kunden", ""), _shop, null, ""));

            menulist.Add(new Menu(Menu.MenuType.Menu, L10nExtension.L10n("Top Hersteller", ""), "icon_supplier", typeof(TopSuppliersPage), L10nExtension.L10n("Top Hersteller", ""), _shop, null, ""));

            menulist.Add(new Menu(Menu.MenuType.Menu, L10nExtension.L10n("Artikel bearbeiten", ""), "icon_edit", typeof(ArticlesPage), L10nExtension.L10n("Artikel bearbeiten", ""), _shop, null, ""));

            _actionsList = new ListView()
            {
                RowHeight = 60,
                BackgroundColor = Color.FromHex(Settings.colorBackgroundList),
                ItemsSource = menulist,
                ItemTemplate = new DataTemplate(typeof(MenuViewCell)),
            };

            // Binds each cell's Menu property to the Menu path of its list item.
            _actionsList.ItemTemplate.SetBinding(MenuViewCell.MenuProperty, "Menu");
            _actionsList.VerticalOptions = LayoutOptions.FillAndExpand;
            _actionsList.ItemSelected += OnItemSelected;
            _lblMaintenance = new Label
            {
                Text = L10nExtension.L10n("Wartungsmodus", ""),
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorAccent),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 170,
                LineBreakMode = LineBreakMode.NoWrap,

            };

            _swMaintenance = new Switch
            {
                OnColor = Color.FromHex(Settings.colorPrimary),
                ThumbColor = Color.FromHex(Settings.colorLightPrimary)
            };

            // Every change of IsToggled, whether by the user or by code, goes through this
            // handler.
            _swMaintenance.Toggled += SwMaintenance_Toggled;

            var layoutMaintenance = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0,
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone,
                Children =
                {
                    _lblMaintenance,
                    _swMaintenance
                }
            };

            _lblShopMessage = new Label
            {
                Text = L10nExtension.L10n("Shop-Mitteilung", ""),
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorAccent),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 170,
                LineBreakMode = LineBreakMode.NoWrap,

            };

            _lblShopMessageText = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorPrimary),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 170,
                LineBreakMode = LineBreakMode.NoWrap,
            };

            _editShopMessage = new Button()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = L10nExtension.L10n("Bearbeiten", ""),
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                Command = new Command(async () =>
                {
                    var result = await UserDialogs.Instance.PromptAsync(new PromptConfig()
                    {
                        Title = L10nExtension.L10n("Eingabe", ""),
                        InputType = InputType.Default,
                        Text = _lblShopMessageText.Text,
                    });

                    if (result.Ok)
                    {
                        _lblShopMessageText.Text = result.Value;
                        SetShopMessage(_lblShopMessageText);
                    }
                }),
            };

            var layoutShopMessage = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0,
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone,
                Children =
                {
                    _lblShopMessage,
                    _lblShopMessageText,
                    _editShopMessage
                }
            };

            // Zusammenfügen
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Children =
                {
                    Extensions.ShopNameView(this, _shop, null),
                    _actionsList,
                    layoutMaintenance,
                    layoutShopMessage,
                }
            };

        }

        void SwMaintenance_Toggled(object sender, ToggledEventArgs e)
        {
            // With the flag set, the event came from UpdateShop or RevertMaintenanceState, so no
            // request is made. The flag is cleared either way, so it covers exactly one event.
            if (!_flagUpdating)
                ToggleMaintenance((Switch)sender);

            _flagUpdating = false;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem after navigating raises this event again with null, which this
            // check ignores. Clearing it also lets the same entry be tapped again.
            if (e.SelectedItem != null)
            {
                var menuItem = (Menu)e.SelectedItem;
                var targetType = menuItem.TargetType;

                if (targetType != null)
                {
                    // A second constructor argument is passed only when both payloads are set. All
                    // entries here set both, so each target page is built with its title and the
                    // shop.
                    if (menuItem.Payload1 != "" && menuItem.Payload2 != null)
                        Navigation.PushAsync((Page)Activator.CreateInstance(targetType, new object[] { menuItem.Payload1, menuItem.Payload2 }));
                    else
                        Navigation.PushAsync((Page)Activator.CreateInstance(targetType, new object[] { menuItem.Payload1 }));

                    (sender as ListView).SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Flips the switch to its other state with the flag set, so the resulting Toggled event is
        /// skipped and no second request is sent. For example, if the user turns the switch on and
        /// the request fails, this sets it back to off without asking to turn maintenance off.
        /// </summary>
        void RevertMaintenanceState(Switch sw)
        {
            _flagUpdating = true;
            if (sw.IsToggled)
                sw.IsToggled = false;
            else
                sw.IsToggled = true;
        }

        /// <summary>
        /// Sends the label's current text as the new shop message. The label already shows the new
        /// text when this is called.
        /// </summary>
        async void SetShopMessage(Label msgLabel)
        {
            if (_shop.IsDemo)
            {
                this.ShowToast(L10nExtension.L10n("msg.not_in_demo", ""));
                msgLabel.Text = _oldShopMessage;
                return;
            }

            // Authentication is required only where the device offers a fingerprint; elsewhere the
            // message is sent without it.
            if (await CrossFingerprint.Current.IsAvailableAsync(false))
            {
                var authRequestConfig = new AuthenticationRequestConfiguration(L10nExtension.L10n("Bitte authentifizieren Sie sich!", ""), L10nExtension.L10n("Um die App zu entsperren.", ""));

                var res = await CrossFingerprint.Current.AuthenticateAsync(authRequestConfig);

                if (!res.Authenticated)
                {
                    this.ShowToast(ToastNotificationType.Error, L10nExtension.L10n("Fehler", ""), L10nExtension.L10n("Nicht berechtigt.", ""));
                    msgLabel.Text = _oldShopMessage;
                    return;
                }
            }

            var result = await Api.setShopMessage(_shop.ShopId, msgLabel.Text);

            // The response updates _shop before Success is checked, so it is applied on failure
            // too.
            result.UpdateShop(_shop);

            if (result.Success == 1)
                this.ShowToast(ToastNotificationType.Success, L10nExtension.L10n("OK", ""), L10nExtension.L10n("Die Shop-Mitteilung wurde erfolgreich gesetzt.", ""));
            else
            {
                this.ShowToast(ToastNotificationType.Warning, L10nExtension.L10n("Hint", ""), L10nExtension.L10n("Die Shop-Mitteilung konnte nicht gesetzt werden.", ""));
                msgLabel.Text = _oldShopMessage;
            }

            // After success this is the new text, and after failure it is the restored one, so the
            // baseline matches what the label shows.
            _oldShopMessage = msgLabel.Text;
        }

        /// <summary>
        /// By the time this runs the switch already shows the requested state: IsToggled true means
        /// "turn on". The demo shop, auth failure, a declined confirmation and an API result other
        /// than 1 all flip the switch back through RevertMaintenanceState.
        /// </summary>
        async void ToggleMaintenance(Switch sw)
        {
            // SwMaintenance_Toggled casts sender to Switch, so a null sender stops here without
            // any request.
            if(sw == null)
            {
                return;
            }

            if (_shop.IsDemo)
            {
                this.ShowToast(L10nExtension.L10n("msg.not_in_demo", ""));
                // The switch is still being set here, so it is flipped back once that has finished.
                Device.BeginInvokeOnMainThread(() => RevertMaintenanceState(sw));
                return;
            }

            // As in SetShopMessage, authentication is asked for only when the device offers a
            // fingerprint.
            if (await CrossFingerprint.Current.IsAvailableAsync(false))
            {
                var authRequestConfig = new AuthenticationRequestConfiguration(L10nExtension.L10n("Bitte authentifizieren Sie sich!", ""), L10nExtension.L10n("Um die App zu entsperren.", ""));

                var res = await CrossFingerprint.Current.AuthenticateAsync(authRequestConfig);

                if (!res.Authenticated)
                {
                    this.ShowToast(ToastNotificationType.Error, L10nExtension.L10n("Fehler", ""), L10nExtension.L10n("Nicht berechtigt.", ""));
                    // Unlike the demo path, this runs after awaiting authentication, so the switch
                    // is flipped back directly.
                    RevertMaintenanceState(sw);
                    return;
                }
            }

            // Set only when the API returns 1. A declined confirmation or any other result leaves
            // it false, and the switch is flipped back at the end.
            bool success = false;

            if (sw.IsToggled)
            {
                if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
                {
                    Message = L10nExtension.L10n("Soll der Wartungsmodus jetzt EINgeschaltet werden?", ""),
                    OkText = L10nExtension.L10n("Ja", ""),
                    CancelText = L10nExtension.L10n("Nein", "")
                }))
                {
                    var res = await Api.setMaintenanceMode(_shop.ShopId, true);

                    // The response updates _shop whatever its Success value; the same holds for
                    // the switch-off branch.
                    res.UpdateShop(_shop);

                    if (res.Success == 1)
                    {
                        this.ShowToast(ToastNotificationType.Success, L10nExtension.L10n("OK", ""), L10nExtension.L10n("Der Wartungmodus wurde erfolgreich EINgeschaltet.", ""));
                        success = true;
                    }
                    else
                        this.ShowToast(ToastNotificationType.Warning, L10nExtension.L10n("Hint", ""), L10nExtension.L10n("Der Wartungmodus konnte nicht EINgeschaltet werden.", ""));
                }
            }
            else
            {
                if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
                {
                    Message = L10nExtension.L10n("Soll der Wartungsmodus jetzt AUSgeschaltet werden?", ""),
                    OkText = L10nExtension.L10n("Ja", ""),
                    CancelText = L10nExtension.L10n("Nein", "")
                }))
                {
                    var res = await Api.setMaintenanceMode(_shop.ShopId, false);

                    res.UpdateShop(_shop);

                    if (res.Success == 1)
                    {
                        this.ShowToast(ToastNotificationType.Success, L10nExtension.L10n("OK", ""), L10nExtension.L10n("Der Wartungmodus wurde erfolgreich AUSgeschaltet.", ""));
                        success = true;
                    }
                    else
                        this.ShowToast(ToastNotificationType.Warning, L10nExtension.L10n("Hint", ""), L10nExtension.L10n("Der Wartungmodus konnte nicht AUSgeschaltet werden.", ""));
                }
            }

            if (!success)
                RevertMaintenanceState(sw);
        }
    }
}
