/*
 * Builds a modal page that adds a new shop connection or edits an existing one, using a ShopConfig
 * object and a Transaction passed in by the caller. The constructor makes the ShopConfig the
 * binding context, so the entries and switches read from and write straight into it. Checking the
 * connection, by button or QR scan, runs CheckShop: it decodes the key if needed, asks the Api for
 * the shop list, then copies the chosen shop's settings and today's figures into the ShopConfig.
 * Closing runs dismiss, which commits the transaction only when a shop was activated and otherwise
 * disposes it. The Close command is disabled while network calls are pending.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Settings;
using Realms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Mobile;
using Switch = Xamarin.Forms.Switch;

namespace ShopManager
{
    /// <summary>
    /// Keeps one ShopConfig under edit for the lifetime of the page. Every control is built once in
    /// InitScreen, and CheckShop later changes only the visibility of some of them.
    /// </summary>
    public class ShopEntryPage : BaseContentPage
    {
        /// <summary>
        /// Owned by this page from construction on: dismiss either commits it or disposes it, and
        /// nothing else here touches it.
        /// </summary>
        Transaction _transaction;
        ShopConfig _shopConfig;
        /// <summary>
        /// When true, the scan button and the three chart switches start hidden.
        /// </summary>
        bool _addDemoShop;
        StackLayout _stack;
        Entry _eShophost;
        Entry _eApiKey;
        Button _btnScan;
        Button _btnOk;
        Button _btnClose;
        Label _lblShophost;
        Label _lblApiKey;
        Label _lblShopName;
        Label _lblShopTitle;
        Label _lblShopVersion;
        Label _lblApiVersion;
        Label _lblShoptype;
        Label _eShopName;
        Label _eShopTitle;
        Label _eShopVersion;
        Label _eApiVersion;
        Label _lblShowTrend;
        Label _lblLabelsAuto;
        Label _lblShowEstimate;
        Switch _swShowTrend;
        Switch _swLabelsAuto;
        Switch _swShowEstimate;
        /// <summary>
        /// The Close button's command. Its can-execute check reads canClose, so every change to
        /// canClose is followed by ChangeCanExecute to make the button query it again.
        /// </summary>
        Command closeCommand;
        /// <summary>
        /// False only while an Api call is awaited, so the page cannot be closed, and the
        /// transaction ended, in the middle of a request.
        /// </summary>
        bool canClose;

        public ShopEntryPage(ShopConfig shopConfig, Transaction transaction, bool AddDemoShop = false)
        {
            // Set before InitScreen, which also sets it, so the Close command starts out enabled.
            canClose = true;

            _shopConfig = shopConfig;

            _transaction = transaction;
            _addDemoShop = AddDemoShop;

            // The bindings created in InitScreen take their paths from this object, so the context
            // must be set before they resolve. Entry text and switch state bind two-way by
            // default, so user edits land in _shopConfig directly.
            BindingContext = _shopConfig;

            // An already active config gets the edit title; a fresh one gets the add title. The
            // same test picks the heading label inside InitScreen.
            Title = _shopConfig.IsActive ? L10nExtension.L10n("Shop bearbeiten") : L10nExtension.L10n("Neuen Shop hinzufügen");

            InitScreen();
        }

        #region UI
        /// <summary>
        /// Creates every control and arranges them from top to bottom: heading, host and key
        /// entries, scan button, a scrolling detail area, and the OK/Close row. Visibility that
        /// depends on the shop is worked out from _shopConfig only at this point; later updates
        /// come from CheckShop or from the Has* bindings.
        /// </summary>
        void InitScreen()
        {
            canClose = true;

            // The second lambda is the can-execute check. Because it reads the field at call time,
            // flipping canClose has no effect until ChangeCanExecute runs.
            closeCommand = new Command(() => 
                { 
                    dismiss(); 
                }, 
                () => { return canClose; });

            _btnClose = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(Settings.colorAccent),
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                TextColor = Color.FromHex(Settings.colorAccent),
                BorderWidth = 1d,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                Text = L10nExtension.L10n("Schließen"),
                Command = closeCommand
            };

            _lblShophost = new Label
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                TextColor = Color.FromHex(Settings.colorText),
                Text = L10nExtension.L10n("URL des Shopware-Shops")
            };
            _eShophost = new Entry
            {
                BackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
                TextColor = Color.FromHex(Settings.colorTextInverse),
                Placeholder = L10nExtension.L10n("inkl. http:// oder https://"),
                Keyboard = Keyboard.Url
            };
            // Binds to Shophost on the binding context. The scan handler's writes to this entry
            // therefore also reach the config.
            _eShophost.SetBinding(Entry.TextProperty, new Binding(path: "Shophost"));
            _lblApiKey = new Label
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                TextColor = Color.FromHex(Settings.colorText),
                Text = L10nExtension.L10n("API-Key")
            };
            _eApiKey = new Entry
            {
                BackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
                TextColor = Color.FromHex(Settings.colorTextInverse),
                Placeholder = L10nExtension.L10n("siehe Plugin-Einstellungen in Shopware"),
                IsPassword = true
            };
            // The entry holds whatever was typed, including a key in the bracketed form. Only
            // CheckShop decodes that form, and it stores the decoded key back only when a
            // preselected shop id came with it.
            _eApiKey.SetBinding(Entry.TextProperty, new Binding(path: "ApiKey"));

            _lblShopName = new Label
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                TextColor = Color.FromHex(Settings.colorText),
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
                Text = L10nExtension.L10n("Shop-Name"),
                Margin = new Thickness(0, 15, 0, 0)
            };
            // The Has* paths hide each caption together with its value label, so empty details
            // show no empty rows. Name, title and version each follow the same pattern below.
            _lblShopName.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "HasName"));
            _eShopName = new Label
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                TextColor = Color.FromHex(Settings.colorTextInverse),
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(Settings.colorLightPrimary),
            };
            _eShopName.SetBinding(Label.TextProperty, new Binding(path: "Shopname"));
            _eShopName.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "HasName"));

            _lblShopTitle = new Label
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                TextColor = Color.FromHex(Settings.colorText),
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
                Text = L10nExtension.L10n("Shop-Titel")
            };
            _lblShopTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "HasTitle"));
            _eShopTitle = new Label
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                TextColor = Color.FromHex(Settings.colorTextInverse),
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(Settings.colorLightPrimary),
            };
            _eShopTitle.SetBinding(Label.TextProperty, new Binding(path: "Shoptitle"));
            _eShopTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "HasTitle"));

            _lblShopVersion = new Label
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                TextColor = Color.FromHex(Settings.colorText),
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
                Text = L10nExtension.L10n("Shopware-Version")
            };
            _lblShopVersion.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "HasVersion"));
            _eShopVersion = new Label
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                TextColor = Color.FromHex(Settings.colorTextInverse),
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(Settings.colorLightPrimary),
            };
            _eShopVersion.SetBinding(Label.TextProperty, new Binding(path: "Version"));
            _eShopVersion.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "HasVersion"));

            _lblApiVersion = new Label
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                TextColor = Color.FromHex(Settings.colorText),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
                Text = L10nExtension.L10n("Api-Version")
            };
            _lblApiVersion.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "HasVersion"));
            _eApiVersion = new Label
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                TextColor = Color.FromHex(Settings.colorTextInverse),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(Settings.colorLightPrimary),
            };
            _eApiVersion.SetBinding(Label.TextProperty, new Binding(path: "ApiVersion"));
            _eApiVersion.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "HasVersion"));

            // Hidden when adding the demo shop, so that shop's host and key cannot be replaced by
            // a scan.
            _btnScan = new Button
            {
                Text = L10nExtension.L10n("Oder: QR-Code scannen"),
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                BorderColor = Color.FromHex(Settings.colorAccent),
                TextColor = Color.FromHex(Settings.colorAccent),
                BorderWidth = 1d,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                IsVisible = !_addDemoShop,
                Command = new Command(() => { scanQRCode();}),
                Margin = new Thickness(0, 20, 0, 0)
            };

            // The lambda reads the entries' text at click time, not at build time, so the values
            // the user last typed are the ones checked.
            _btnOk = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(Settings.colorBorder),
                BackgroundColor = Color.FromHex(Settings.colorAccent),
                Text = L10nExtension.L10n($"Verbindung prüfen"),
                TextColor = Color.FromHex(Settings.colorTextInverse),
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                Command = new Command(() => { CheckShop(_eShophost.Text, _eApiKey.Text); })
            };
            // Shows the events-shop marker only when the config is already flagged at build time.
            // CheckShop later toggles its visibility from the fetched shop type.
            _lblShoptype = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                TextColor = Color.FromHex(Settings.colorAccent),
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                Text = _shopConfig.IsEventsShop ? L10nExtension.L10n("eventshop") : "",
                IsVisible = _shopConfig.IsEventsShop,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // The chart options start visible only for a config that already has a host, is not
            // the demo shop and is not an events shop. For a brand-new empty config they stay
            // hidden until a successful check turns them on. The same test is repeated for each of
            // the six label and switch controls.
            _lblShowTrend = new Label
            {
                TextColor = Color.FromHex(Settings.colorText),
                Text = L10nExtension.L10n("Trend anzeigen"),
                IsVisible = (_shopConfig.Shophost != "") && (!_addDemoShop) && (!_shopConfig.IsEventsShop)
            };
            _swShowTrend = new Switch
            {
                OnColor = Color.FromHex(Settings.colorPrimary),
                ThumbColor = Color.FromHex(Settings.colorLightPrimary),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = (_shopConfig.Shophost != "") && (!_addDemoShop) && (!_shopConfig.IsEventsShop)
            };
            // Two-way binding, so toggling the switch writes ShowTrend on the config inside the
            // open transaction.
            _swShowTrend.SetBinding(Switch.IsToggledProperty, new Binding(path: "ShowTrend"));

            _lblShowEstimate = new Label
            {
                TextColor = Color.FromHex(Settings.colorText),
                Text = L10nExtension.L10n("Vorhersage anzeigen"),
                IsVisible = (_shopConfig.Shophost != "") && (!_addDemoShop) && (!_shopConfig.IsEventsShop)
            };
            _swShowEstimate = new Switch
            {
                OnColor = Color.FromHex(Settings.colorPrimary),
                ThumbColor = Color.FromHex(Settings.colorLightPrimary),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = (_shopConfig.Shophost != "") && (!_addDemoShop) && (!_shopConfig.IsEventsShop)
            };
            _swShowEstimate.SetBinding(Switch.IsToggledProperty, new Binding(path: "ShowEstimate"));

            _lblLabelsAuto = new Label
            {
                TextColor = Color.FromHex(Settings.colorText),
                Text = L10nExtension.L10n("Chart-Labels automatisch"),
                IsVisible = (_shopConfig.Shophost != "") && (!_addDemoShop) && (!_shopConfig.IsEventsShop)
            };
            _swLabelsAuto = new Switch
            {
                OnColor = Color.FromHex(Settings.colorPrimary),
                ThumbColor = Color.FromHex(Settings.colorLightPrimary),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = (_shopConfig.Shophost != "") && (!_addDemoShop) && (!_shopConfig.IsEventsShop)
            };
            _swLabelsAuto.SetBinding(Switch.IsToggledProperty, new Binding(path: "LabelsAuto"));

            // Only the options and shop details scroll. The entries above and the button row below
            // stay fixed, because the scroll view fills whatever space is left in _stack.
            var scrollViewDetails = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout {
                            Orientation = StackOrientation.Vertical,
                            Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                            Margin = new Thickness(0, 20, 0, 0),
                            Children = {
                                new StackLayout { 
                                    Orientation = StackOrientation.Horizontal,
                                    Children = { _lblShowTrend, _swShowTrend }
                                }
                                ,
                                new StackLayout{
                                    Orientation = StackOrientation.Horizontal,
                                    Children = { _lblShowEstimate, _swShowEstimate}
                                }
                                ,
                                new StackLayout{
                                    Orientation = StackOrientation.Horizontal,
                                    Children = { _lblLabelsAuto, _swLabelsAuto}
                                }
                            }
                        },
                        _lblShoptype,
                        _lblShopName,
                        _eShopName,
                        _lblShopTitle,
                        _eShopTitle,
                        new StackLayout {
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                new StackLayout{
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Children = { _lblShopVersion, _eShopVersion}
                                },
                                new StackLayout{
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Children = { _lblApiVersion, _eApiVersion}
                                }
                            }
                        },
                    }
                }
            };
            // The button row is added last and placed at the end, so it stays below the expanding
            // scroll view.
            _stack = new StackLayout
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                Children = {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = _shopConfig.IsActive? L10nExtension.L10n("Shop bearbeiten"): L10nExtension.L10n("Neuen Shop hinzufügen"),
                        TextColor = Color.FromHex(Settings.colorPrimary),
                        FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                        FontAttributes = FontAttributes.Bold,
                        HeightRequest = 25
                    },
                    this.Spacer(10),
                    _lblShophost,
                    _eShophost,
                    _lblApiKey,
                    _eApiKey,
                    _btnScan,
                    scrollViewDetails,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.End,
                        Margin = new Thickness(0,30,0,0),
                        Children = { _btnOk, _btnClose }
                    }
                }
            };

            Content = _stack;
        }
        #endregion

        /// <summary>
        /// Save data and close page
        /// </summary>
        void dismiss()
        {
            // A config becomes active either because it came in that way or because CheckShop
            // marked it after loading figures. Only then are the edits kept and the other pages
            // notified with "shopedited".
            if (_shopConfig.IsActive)
            {
                _transaction.Commit();
                MessagingCenter.Send(new MsgShop("", _shopConfig), "shopedited");
            } else {
                // Disposing the transaction without committing it rolls back every edit made
                // through the bindings, including a half-filled new shop.
                _transaction.Dispose();
            }
            // Not awaited, so dismiss returns before the pop animation finishes.
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Scan QR code on Android/iOS
        /// </summary>
        async void scanQRCode()
        {
            // Without a camera the method leaves after a toast and the scanner is never opened.
            if (!CrossMedia.Current.IsCameraAvailable)
            {
                this.ShowToast(Plugin.Toasts.ToastNotificationType.Error,L10nExtension.L10n("Achtung"), L10nExtension.L10n("Ihr Gerät verfügt leider über keine Kamera."));
                return;
            }

            // Limits decoding to QR codes. The resolution choice is handed to a platform service
            // fetched from DependencyService.
            var options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new List<ZXing.BarcodeFormat>() { ZXing.BarcodeFormat.QR_CODE },
                CameraResolutionSelector = DependencyService.Get<IZXingHelper>().SelectLowestResolutionMatchingDisplayAspectRatio,
            };
            var scanner = new MobileBarcodeScanner();
            // A null result means no code was delivered, for example when the scan is cancelled,
            // and the page is left as it was.
            var scanResult = await scanner.Scan(options);
            if (scanResult is null)
                return;

            // An empty text is ignored as well. Otherwise the text is split into host and key.
            if (scanResult.Text != "")
            {
                System.Console.WriteLine("QR-Code gescannt");
                string url = "";
                string key = "";
                // Both out values start as empty strings. If getParts leaves one empty, CheckShop
                // returns silently on its empty-string guard.
                Api.getParts(scanResult.Text, out url, out key);
                _eShophost.Text = url;
                _eApiKey.Text = key;
                // The parsed values are passed directly instead of being read back from the
                // entries, so the check runs on exactly what was scanned.
                CheckShop(url, key);
            }
        }

        /// <summary>
        /// Check the entered Shop
        /// </summary>
        /// <param name="host"></param>
        /// <param name="apikey"></param>
        async void CheckShop(string host, string apikey)
        {
            // Stays empty unless the key comes in the bracketed form. An empty value later means
            // no shop was preselected.
            string preselectedShopId = "";

            // Missing host or key ends the check without a message. This guard also keeps the
            // Substring calls below from running on an empty key.
            if (String.IsNullOrEmpty(host) || String.IsNullOrEmpty(apikey))
                return;

            // A key wrapped in square brackets is Base64 text. Once decoded it must begin with an
            // underscore and is split on underscores: for "_abc_7", parts[0] is empty, parts[1]
            // "abc" becomes the key and parts[2] "7" the preselected shop id. Text that is not Base64
            // decodes to nothing and fails the underscore check.
            if (apikey.Substring(0, 1) == "[" && apikey.Substring(apikey.Length - 1) == "]")
            {
                byte[] bytes;
                try
                {
                    // The brackets are cut off before decoding. For the input "[]" the inner text
                    // is empty and decodes to zero bytes, which then fail the underscore test.
                    bytes = Convert.FromBase64String(apikey.Substring(1, apikey.Length - 2));
                }
                catch (FormatException)
                {
                    // Text that is not valid Base64 becomes an empty byte array, so the same error
                    // toast as for a bad decoded key is shown instead of an exception.
                    bytes = new byte[0];
                }
                // The decoded key replaces the bracketed form for everything below, including the
                // endpoint choice and the credentials.
                apikey = System.Text.Encoding.ASCII.GetString(bytes);
                if (!apikey.StartsWith("_"))
                {
                    this.ShowToast(Plugin.Toasts.ToastNotificationType.Error, L10nExtension.L10n("Achtung"), L10nExtension.L10n("Der Shop konnte nicht erreicht werden. Sind die Daten korrekt? Bitte aktualisieren Sie ggf. das Shopmanager-Plugin in Shopware."), new TimeSpan(hours: 0, minutes: 0, seconds: 6));
                    return;
                }
                // Split on underscores, so a shop id that itself contains an underscore would be
                // cut short at it.
                var parts = apikey.Split('_');
                apikey = parts[1];
                preselectedShopId = parts[2];
            }

            string apiUrlString = "";
            // The two key formats call different endpoints. The Shopware 6 path keeps its literal
            // "{version}" placeholder, so the braces reach the URI check unchanged.
            if (Api.IsShopware6Key(apikey))
                apiUrlString = $"{host}{Api.API_SHOPCONFIG6}";
            else
                apiUrlString = $"{host}{Api.API_SHOPCONFIG}";

            // Host and endpoint are joined as plain text, so a host without a scheme, such as
            // "shop.example", fails this absolute-URI test and nothing is sent.
            if (!Uri.TryCreate(apiUrlString, UriKind.Absolute, out Uri apiUrl))
            {
                this.ShowToast(Plugin.Toasts.ToastNotificationType.Error, L10nExtension.L10n("Achtung"), L10nExtension.L10n("Keine gültige URL, bitte überprüfen Sie Ihre Eingaben."));
                return;
            }

            // The loading overlay is shown before the first request and hidden again right after
            // it, before any toast appears.
            UserDialogs.Instance.ShowLoading();
            // The Api keeps the host and key for the getShopConfig and getShopStatistics calls
            // that follow.
            Api.SetCredentials(host, apikey);

            // Close is disabled around each awaited call. Without this, dismiss could commit or
            // dispose the transaction while the response is still being written into _shopConfig.
            canClose = false;
            closeCommand.ChangeCanExecute();
            ShopList result = await Api.getShopConfig("");
            canClose = true;
            closeCommand.ChangeCanExecute();
            UserDialogs.Instance.HideLoading();

            // Only a Success of 0 counts as failure here. Any other value goes on to read
            // Shops[0].
            if (result.Success == 0)
            {
                this.ShowToast(Plugin.Toasts.ToastNotificationType.Error, L10nExtension.L10n("Achtung"), L10nExtension.L10n("Der Shop konnte nicht erreicht werden. Sind die Daten korrekt? Bitte aktualisieren Sie ggf. das Shopmanager-Plugin in Shopware."), new TimeSpan(hours: 0, minutes: 0, seconds: 6));
                return;
            }

            // The shop type of the first returned shop decides for the whole page. A standard shop
            // shows the three chart switches and hides the events marker; any other type does the
            // reverse.
            _lblShowTrend.IsVisible = result.Shops[0].IsStandardShop;
            _swShowTrend.IsVisible = result.Shops[0].IsStandardShop;
            _lblShowEstimate.IsVisible = result.Shops[0].IsStandardShop;
            _swShowEstimate.IsVisible = result.Shops[0].IsStandardShop;
            _lblLabelsAuto.IsVisible = result.Shops[0].IsStandardShop;
            _swLabelsAuto.IsVisible = result.Shops[0].IsStandardShop;
            _lblShoptype.IsVisible = !result.Shops[0].IsStandardShop;

            // A single shop is taken without asking the user. With several shops an action sheet
            // is shown first.
            if (result.Shops.Count == 1)
            {
                // Fills _shopConfig from the returned shop, then sets the API version from the
                // list result.
                ShopConfig.Copy(_shopConfig, result.Shops[0]);
                _shopConfig.ApiVersion = result.ApiVersion;
                // A key that came with a preselected id is stored in decoded form and the config
                // is locked. A plain key is left as the binding wrote it.
                if (preselectedShopId != "")
                {
                    _shopConfig.ApiKey = apikey;
                    _shopConfig.IsLocked = true;
                }

                canClose = false;
                closeCommand.ChangeCanExecute();
                // Fetches today's figures for the single shop. This branch runs for events shops
                // too, unlike the multi-shop branch, which skips the call for them.
                ShopStats stats = await Api.getShopStatistics(_shopConfig.ShopId, "day");
                canClose = true;
                closeCommand.ChangeCanExecute();
                // IsActive is set only when the figures load, so dismiss commits only a shop whose
                // statistics call succeeded; otherwise the user is told, as for several shops.
                if (stats.Success == 1)
                {
                    // Today's turnover and order count from the statistics response are stored on
                    // the config.
                    _shopConfig.Turnover = stats.Statistics.TodayTurnover;
                    _shopConfig.Orders = stats.Statistics.TodayOrders;
                    _shopConfig.IsActive = true;
                }
                // The widget is notified whether or not the figures loaded, using whatever host,
                // key, shop id and currency the config now holds.
                DependencyService.Get<ILocale>().NotifyWidget(_shopConfig.Shophost, _shopConfig.ApiKey, _shopConfig.ShopId, _shopConfig.CurrencySymbol);
                // The toast checks failure first, and only a success then tells events shops and
                // standard shops apart.
                if (stats.Success != 1)
                {
                    this.ShowToast(Plugin.Toasts.ToastNotificationType.Error, L10nExtension.L10n("Achtung"), L10nExtension.L10n("Die Daten konnten nicht aktualisiert werden. Besteht eine Datenverbindung und ist der Shop erreichbar?"));
                } else if (_shopConfig.IsEventsShop)
                {
                    this.ShowToast(Plugin.Toasts.ToastNotificationType.Success, L10nExtension.L10n("OK"), L10nExtension.L10n("Der Zugang zum Events-Shop war erfolgreich. Sie können diese Seite jetzt schließen."));
                } else {
                    this.ShowToast(Plugin.Toasts.ToastNotificationType.Success, L10nExtension.L10n("OK"), L10nExtension.L10n("Der Zugang zum Shop war erfolgreich. Sie können diese Seite jetzt schließen."));
                }
            } else {
               // wenn gefunden, Daten anzeigen
                List<string> shopNames = new List<string>();
                // Without a preselected id every shop is offered. With one, only shops whose id
                // matches are listed, for example only B from A(id 1) and B(id 2) when the id is
                // "2".
                foreach (ShopConfig shop in result.Shops)
                {
                    if ((preselectedShopId == "") || (preselectedShopId == shop.ShopId))
                        shopNames.Add(shop.Shopname);
                }
                string title = Api.IsShopware6 ? L10nExtension.L10n("Verkaufskanal auswählen") : L10nExtension.L10n("Subshop auswählen");
                string selectedShopName = "";
                // The summarize button is offered only when no shop is preselected. A preselected
                // key can therefore only pick a single shop.
                if (preselectedShopId == "")
                {
                    string summarizeTitle = Api.IsShopware6 ? L10nExtension.L10n("Alle Verkaufskanäle zusammenfassen") : L10nExtension.L10n("Alle Subshops zusammenfassen");
                    // DisplayActionSheet returns the text of the pressed button, so the reply is
                    // either a shop name, the summarize text or the cancel text.
                    selectedShopName = await DisplayActionSheet(title, L10nExtension.L10n("Abbrechen"), summarizeTitle, shopNames.ToArray());
                } else {
                    selectedShopName = await DisplayActionSheet(title, L10nExtension.L10n("Abbrechen"), null, shopNames.ToArray());
                }
                // Counts the shops passed without a match. Only the first shop, when i is 0, can
                // serve as the template for the summary.
                int i = 0;
                foreach (ShopConfig shop in result.Shops)
                {
                    bool continueit = false;
                    // Names are compared, not ids, and the loop returns on its first match, so
                    // among shops with the same name the earliest one in the list is taken.
                    if (shop.Shopname == selectedShopName)
                    {
                        ShopConfig.Copy(_shopConfig, shop);
                        _shopConfig.ApiVersion = result.ApiVersion;
                        if (preselectedShopId != "")
                        {
                            _shopConfig.ApiKey = apikey;
                            _shopConfig.IsLocked = true;
                        }
                        continueit = true;
                    } else {
                        // The reply is compared against both summarize texts, since the one shown
                        // depends on Api.IsShopware6. A reply that matches no shop and no summary,
                        // such as cancel, leaves the loop without changing _shopConfig.
                        if ((selectedShopName == L10nExtension.L10n("Alle Subshops zusammenfassen")) || (selectedShopName == L10nExtension.L10n("Alle Verkaufskanäle zusammenfassen")))
                        {
                            if (i == 0)
                            {
                                ShopConfig.Copy(_shopConfig, shop);
                                _shopConfig.ApiVersion = result.ApiVersion;
                                // With shops "DE" and "EN", the summary copies "DE", renames it
                                // "*DE*" and clears ShopId. The empty id is then passed to
                                // getShopStatistics.
                                _shopConfig.Shopname = "*" + _shopConfig.Shopname + "*";
                                _shopConfig.ShopId = "";
                                continueit = true;
                            }
                        }
                    }

                    if (continueit)
                    {
                        // Events shops skip the statistics call. They are activated at once with
                        // zero turnover and zero orders.
                        if (_shopConfig.IsEventsShop)
                        {
                            _shopConfig.Turnover = 0;
                            _shopConfig.Orders = 0;
                            _shopConfig.IsActive = true;

                            this.ShowToast(Plugin.Toasts.ToastNotificationType.Success, L10nExtension.L10n("OK"), L10nExtension.L10n("Der Zugang zum Shop war erfolgreich. Sie können diese Seite jetzt schließen."));
                        } else {
                            // This is the second loading overlay in this method; the first was
                            // hidden after getShopConfig returned. Close is disabled again while
                            // the call is awaited.
                            UserDialogs.Instance.ShowLoading();
                            canClose = false;
                            closeCommand.ChangeCanExecute();
                            ShopStats stats = await Api.getShopStatistics(_shopConfig.ShopId, "day");
                            canClose = true;
                            closeCommand.ChangeCanExecute();
                            UserDialogs.Instance.HideLoading();
                            if (stats.Success == 1)
                            {
                                _shopConfig.Turnover = stats.Statistics.TodayTurnover;
                                _shopConfig.Orders = stats.Statistics.TodayOrders;
                                _shopConfig.IsActive = true;
                                this.ShowToast(Plugin.Toasts.ToastNotificationType.Success, L10nExtension.L10n("OK"), L10nExtension.L10n("Der Zugang zum Shop war erfolgreich. Sie können diese Seite jetzt schließen."));
                            } else {
                                this.ShowToast(Plugin.Toasts.ToastNotificationType.Error, L10nExtension.L10n("Achtung"), L10nExtension.L10n("Die Daten konnten nicht aktualisiert werden. Besteht eine Datenverbindung und ist der Shop erreichbar?"));
                            }
                        }
                        // The widget gets the config as it stands, including the empty ShopId
                        // after a summary.
                        DependencyService.Get<ILocale>().NotifyWidget(_shopConfig.Shophost, _shopConfig.ApiKey, _shopConfig.ShopId, _shopConfig.CurrencySymbol);
                        // Returning here handles at most one selection, so no later shop in the
                        // list can overwrite the chosen one.
                        return;
                    }

                    // Advances only after a shop that was not taken, so i is 0 only for the first
                    // shop.
                    i++;
                }
            }
        }
    }
}
