/*
 * Shows a single notification message on a full page, with an optional heading, a type icon, the
 * shop it belongs to, a scrollable message body and an optional link button. The constructor
 * stores its arguments in fields, looks up the shop by API key and then builds the whole view in
 * InitScreen, which reads those fields. When the shop has an API key, a "showshop" message
 * carrying that shop is sent through MessagingCenter after the screen is built. The close button
 * pops the topmost modal page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using static ShopManager.L10nExtension;

namespace ShopManager
{
    public class MessagePage : BaseContentPage
    {
        #region configurations
        #endregion

        #region private vars
        StackLayout _stack;
        Image _icon;
        Button _btnOk;
        Button _btnLink;
        Label _lblMessage;
        Label _lblShop;
        /// <summary>
        /// Result of ShopConfig.FindByApiKey; its GetTitle fills the shop label and its ApiKey
        /// decides whether the "showshop" message is sent.
        /// </summary>
        ShopConfig _shop;

        /// <summary>
        /// Compared against Api.NOTIFICATION_MSG and Api.NOTIFICATION_ORDER in InitScreen to choose
        /// the icon.
        /// </summary>
        int _type;
        string _title = "";
        string _message = "";
        string _linkTitle = "";
        string _linkUrl = "";
        #endregion

        /// <summary>
        /// apiKey, linkTitle and linkUrl default to empty strings, which means no shop label and no
        /// link button. All fields are assigned before InitScreen runs because it reads every one
        /// of them.
        /// </summary>
        public MessagePage(int type, string title, string message, string apiKey = "", string linkTitle = "", string linkUrl = "")
        {
            _type = type;
            _title = title;
            _message = message;
            _linkTitle = linkTitle;
            _linkUrl = linkUrl;
            _shop = ShopConfig.FindByApiKey(apiKey);

            Title = "Mitteilung".L10n();

            InitScreen();

            // Runs after InitScreen, so the page is fully built before the message goes out; an
            // empty ApiKey sends nothing.
            if (_shop.ApiKey != "")
            {
                MessagingCenter.Send<MsgShop>(new MsgShop("", _shop), "showshop");
            }
        }

        void InitScreen()
        {
            // An empty title falls back to the localized default heading, so the bold heading
            // label is never blank.
            string _titleNotNull = (_title != "" ? _title : "Mitteilung".L10n());

            // A message type shows "icon_info", an order type shows "icon_order", and any other
            // type gets an empty source, so no icon is drawn.
            _icon = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 25,
                HeightRequest = 25,
                Source = _type == Api.NOTIFICATION_MSG ? "icon_info" : (_type == Api.NOTIFICATION_ORDER ? "icon_order" : "")
            };

            _btnOk = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(Settings.colorBorder),
                BorderWidth = 1,
                FontSize = 18,
                Text = "Schließen".L10n(),
                Command = new Command((obj) => dismiss())
            };

            _lblShop = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex(Settings.colorAccent),
                Text = _shop.GetTitle,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 20
            };
            // Hides the shop label when the shop title is empty, so no empty row sits above the
            // message.
            _lblShop.IsVisible = (_lblShop.Text != "");

            _lblMessage = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex(Settings.colorPrimary),
                Text = _message,
                FontSize = 20,
                LineBreakMode = LineBreakMode.WordWrap,
            };

            _btnLink = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(Settings.colorAccent),
                TextColor = Color.FromHex(Settings.colorTextInverse),
                BorderColor = Color.FromHex(Settings.colorBorder),
                BorderWidth = 1,
                FontSize = 20,
                Command = new Command((obj) => {
                    // With an empty URL the tap does nothing, which happens when only linkTitle
                    // was given.
                    if (_linkUrl != "")
                    {
                        // A malformed URL string makes the Uri constructor throw; the exception is
                        // swallowed so the page stays open.
                        try
                        {
                            Launcher.OpenAsync(new Uri(_linkUrl));
                        }
                        catch (Exception) { /* fehler ignorieren */ }
                    }
                })
            };
            // The title wins over the URL: linkTitle "Details" with any URL shows "Details", while
            // an empty title shows the raw URL. When both are empty the button is hidden.
            _btnLink.Text = (_linkTitle != "" ? _linkTitle : _linkUrl);
            _btnLink.IsVisible = (_btnLink.Text != "");

            // Order from top to bottom: heading, icon, shop name, scrollable message, link button,
            // then the close button in its own horizontal row at the bottom.
            _stack = new StackLayout
            {
                Padding = new Thickness(20, 30, 20, 10),
                Spacing = 5,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Text = _titleNotNull, HorizontalTextAlignment = TextAlignment.Center, FontSize = 18, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap },
                    this.Spacer(15),
                    _icon,
                    this.Spacer(30),
                    _lblShop,
                    new ScrollView { Margin = new Thickness(0, 15, 0, 15), Content = _lblMessage },
                    _btnLink,
                    new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.End, Margin = new Thickness(0, 15, 0, 0), Padding = new Thickness(0, 10, 0, 5), Children = {
                        _btnOk
                    }}
                }
            };

            Content = _stack;
        }

        void dismiss()
        {
            // Closes the topmost modal page with animation.
            Navigation.PopModalAsync(true);
        }
    }
}
