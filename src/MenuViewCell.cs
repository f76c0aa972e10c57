/*
 * Draws one Menu as a list cell. The constructor builds three horizontal layouts: icon and title;
 * icon, title and switch; or icon, title with input text and an edit button. All three sit in one
 * vertical root. Each time the cell gets a new BindingContext, OnBindingContextChanged copies that
 * Menu's values into the shared controls, moves the switch handler to the new Menu, and shows only
 * the layout that matches Menu.Type. The switch and the edit button hand user actions back to the
 * bound Menu's Command.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace ShopManager
{
    public class MenuViewCell : ViewCell
    {
        /// <summary>
        /// Bindable property stored under the name "MenuItem", one-way, default null; the rendering
        /// below reads BindingContext, not this property.
        /// </summary>
        public static readonly BindableProperty MenuProperty =
        BindableProperty.Create("MenuItem", typeof(Menu), typeof(MenuViewCell), null, BindingMode.OneWay);

        public Menu MenuItem
        {
            get { return (Menu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        Label _titleLabel;
        Label _switchLabel;
        Label _textLabel;
        Label _inputLabel;
        CachedImage _icon;
        CachedImage _iconSwitch;
        CachedImage _iconText;
        Button _btnEditInput;
        Switch _switch;
        /// <summary>
        /// The handler now attached to _switch.Toggled is kept here so the next binding can detach
        /// it.
        /// </summary>
        EventHandler<ToggledEventArgs> _toggled;
        StackLayout _stackMenu;
        StackLayout _stackSwitch;
        StackLayout _stackText;
        public MenuViewCell()
        {
            // One tint instance is shared by all three icons and paints each image solid in
            // Settings.colorText.
            TintTransformation tint = new TintTransformation
            {
                HexColor = Settings.colorText,
                EnableSolidColor = true
            };

            _icon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40
            };
            _icon.Transformations.Add(tint);

            // Unlike _icon, the switch and text icons sit on a white background.
            _iconSwitch = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                BackgroundColor = Color.White
            };
            _iconSwitch.Transformations.Add(tint);

            _iconText = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                BackgroundColor = Color.White
            };
            _iconText.Transformations.Add(tint);

            // Tablets get the tablet big font size and other idioms the phone one; titles keep at
            // least 170 units of width and cut off long text at the end.
            _titleLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 170,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorPrimary)
            };

            _switchLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 170,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorAccent)
            };

            _switch = new Switch
            {
                OnColor = Color.FromHex(Settings.colorPrimary),
                ThumbColor = Color.FromHex(Settings.colorLightPrimary)
            };

            _textLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 170,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorAccent)
            };

            // The input value uses the smaller font, with no bold, beneath the title of a Text
            // row.
            _inputLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 170,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.FromHex(Settings.colorPrimary)
            };

            _btnEditInput = new Button
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ImageSource = "icon_edit",
                Command = new Command(async () =>
                {
                    // BindingContext is read when the button is tapped, so the Menu bound at that
                    // moment is used.
                    var menu = (Menu)BindingContext;
                    // The prompt opens with the label's current text already filled in.
                    var result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(new Acr.UserDialogs.PromptConfig
                    {
                        Title = "Eingabe".L10n(),
                        InputType = Acr.UserDialogs.InputType.Default,
                        Text = _inputLabel.Text
                    });

                    // On cancel the label stays as it was and no command runs.
                    if (result.Ok)
                    {
                        // Only the label changes here, not menu.Input; after a rebind the label
                        // shows menu.Input again unless the command stores the new value.
                        _inputLabel.Text = result.Value;
                        // CanExecute gets the prompt result, while Execute gets the label, which
                        // by now holds the entered text.
                        if (menu.Command != null && menu.Command.CanExecute(result))
                            menu.Command.Execute(_inputLabel);
                    }
                })
            };

            // Only the plain menu layout is visible at first; OnBindingContextChanged sets which
            // layout shows.
            _stackMenu = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    _icon,
                    _titleLabel,
                },
                IsVisible = true
            };

            _stackSwitch = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    _iconSwitch,
                    _switchLabel,
                    _switch,
                },
                IsVisible = false
            };

            // The title and input labels are stacked vertically between the icon and the edit
            // button.
            _stackText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    _iconText,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Children = {
                            _textLabel,
                            _inputLabel
                        }
                    },
                    _btnEditInput
                },
                IsVisible = false
            };

            View = new StackLayout
            {
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    _stackMenu,
                    _stackSwitch,
                    _stackText
                }
            };
        }

        /// <summary>
        /// When the cell is recycled, every field is rewritten from the new Menu.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context leaves the controls showing whatever was bound before.
            if (BindingContext != null)
            {
                var menu = (Menu)BindingContext;
                _titleLabel.Text = menu.Title;
                _switchLabel.Text = menu.Title;
                // The previous Menu's handler is removed, so a toggle runs only this Menu's command.
                _switch.Toggled -= _toggled;
                // The lambda captures this Menu, so a toggle runs that Menu's command with the
                // Switch as both the CanExecute and the Execute argument.
                _toggled = (sender, e) =>
                {
                    if (menu.Command != null && menu.Command.CanExecute(sender))
                        menu.Command.Execute(sender);
                };
                // This is set before the handler is attached, so binding runs no command; only a
                // user toggle does.
                _switch.IsToggled = menu.IsToggled;
                _switch.Toggled += _toggled;
                _textLabel.Text = menu.Title;
                // The input label gets menu.Input and drops any text the edit button left there
                // from an earlier Menu.
                _inputLabel.Text = menu.Input;

                // A null or empty Icon clears all three sources.
                _icon.Source = menu.Icon;
                _iconSwitch.Source = menu.Icon;
                _iconText.Source = menu.Icon;

                // Each branch shows exactly one layout and hides the other two; for example, a
                // Switch row shows the switch icon, the title in the accent color and the toggle.
                if (menu.Type == Menu.MenuType.Menu)
                {
                    _stackMenu.IsVisible = true;
                    _stackSwitch.IsVisible = false;
                    _stackText.IsVisible = false;
                }
                else if (menu.Type == Menu.MenuType.Switch)
                {
                    _stackMenu.IsVisible = false;
                    _stackSwitch.IsVisible = true;
                    _stackText.IsVisible = false;
                }
                else if (menu.Type == Menu.MenuType.Text)
                {
                    _stackMenu.IsVisible = false;
                    _stackSwitch.IsVisible = false;
                    _stackText.IsVisible = true;
                }
            }
        }
    }
}
