/*
 * Builds the app settings page: two labelled switches, one for fingerprint access protection and
 * one that prevents dark mode, plus the app version and a close button. Each switch starts from
 * the value currently stored in Settings and writes back to it the moment it is toggled, so
 * nothing is saved when the page closes. Changing the dark-mode switch also reapplies the theme at
 * once through Settings.SetTheme. Font sizes and padding are chosen per device idiom, with
 * separate values for tablets and phones. The close button only pops the topmost modal page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using static ShopManager.L10nExtension;

namespace ShopManager
{
    public class SettingsPage : BaseContentPage
    {
        #region configurations
        #endregion

        #region private vars
        StackLayout _stack;
        Button _btnOk;

        Label _lblUseTouchId;
        Label _lblUseDarkMode;
        Label _lblVersion;
        Xamarin.Forms.Switch _swUseTouchId;
        Xamarin.Forms.Switch _swUseDarkMode;
        #endregion

        public SettingsPage()
        {
            Title = "App Einstellungen".L10n();

            InitScreen();
        }

        private void InitScreen()
        {
            // Every text on this page repeats the same choice: tablets use
            // Settings.FontSizeTabletBig and all other idioms, including desktop, use
            // Settings.FontSizePhoneBig.
            _btnOk = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                BorderColor = Color.FromHex(Settings.colorBorder),
                BackgroundColor = Color.FromHex(Settings.colorAccent),
                TextColor = Color.FromHex(Settings.colorTextInverse),
                BorderWidth = 1,
                Text = "Schließen".L10n(),
                Command = new Command((obj) => dismiss())
            };

            _lblUseTouchId = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex(Settings.colorText),
                Text = "Zugriffsschutz mit Fingerabdruck\n(falls unterstützt)".L10n(),
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig
            };

            // IsToggled is read from Settings each time the page is built, so the switch always
            // shows the stored value.
            _swUseTouchId = new Xamarin.Forms.Switch
            {
                OnColor = Color.FromHex(Settings.colorPrimary),
                ThumbColor = Color.FromHex(Settings.colorLightPrimary),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsToggled = Settings.UseTouchId
            };
            // Writes the new state straight into Settings, so the change holds even if the page is
            // left some other way than the close button.
            _swUseTouchId.Toggled += (sender, e) => {
                Settings.UseTouchId = ((Xamarin.Forms.Switch)sender).IsToggled;
            };

            _lblUseDarkMode = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex(Settings.colorText),
                Text = "Dark-Mode nie verwenden\n(App-Neustart erforderlich)".L10n(),
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig
            };

            // Toggled on means dark mode is never used, matching the label text, so the value is
            // the inverse of enabling dark mode.
            _swUseDarkMode = new Xamarin.Forms.Switch
            {
                OnColor = Color.FromHex(Settings.colorPrimary),
                ThumbColor = Color.FromHex(Settings.colorLightPrimary),
				HorizontalOptions = LayoutOptions.EndAndExpand,
                IsToggled = Settings.PreventDarkMode
            };
            // Stores the value before SetTheme runs, so the theme is computed from the new
            // setting.
            _swUseDarkMode.Toggled += (sender, e) => {
                Settings.PreventDarkMode = ((Xamarin.Forms.Switch)sender).IsToggled;
                // sofort anwenden
                Settings.SetTheme();
            };

            // Bottom-aligned and right-justified, built once from App.GetAppVersion when the page
            // is created.
            _lblVersion = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.FromHex(Settings.colorText),
                Text = "App-Version".L10n() + ": " + App.GetAppVersion(),
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };

            // Each switch row is horizontal: the label fills the free width and the switch, set to
            // EndAndExpand, is pushed to the right edge.
            _stack = new StackLayout
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone,
                Spacing = 5,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Start, Text = "App Einstellungen".L10n(), TextColor = Color.FromHex(Settings.colorPrimary), FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig, FontAttributes = FontAttributes.Bold, HeightRequest = 25 },
                    this.Spacer(25),
                    new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.StartAndExpand, Spacing = 15, Children = {
                        new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand, Children = {
                            _lblUseTouchId,
                            _swUseTouchId
                        }},
                        new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand, Children = {
                            _lblUseDarkMode,
                            _swUseDarkMode
                        }},
                    }},
                    this.Spacer(25),
                    _lblVersion,
                    this.Spacer(25),
                    new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.End, Children = {
                        _btnOk
                    }}
                }
            };

            Content = _stack;
        }

        void dismiss()
        {
            // Closes the topmost modal page with animation; the settings have already been stored
            // by the switch handlers.
            Navigation.PopModalAsync(true);
        }
    }
}
