/*
 * Shows one article of a shop on a modal page and lets staff change its stock level and flags,
 * then save it through the API. The constructor keeps the caller's article, starts FetchArticle
 * without awaiting it and builds the controls in InitScreen. When the fetch returns, its result
 * becomes the binding context, so every control bound by property name fills in at once and Save
 * becomes available. Save sends the fetched object to Api.updateArticle and then calls
 * CloseDetailPage. That method passes the fetched object to the caller's article's CopyFrom before
 * popping the modal; Cancel pops without that step.
 */
using System;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using Switch = Xamarin.Forms.Switch;

namespace ShopManager
{
    public class ArticleEditPage : BaseContentPage
    {
        #region attributes
        /// <summary>
        /// Supplies the shop id for the fetch and the currency symbol for the price labels, so it
        /// must be set before FetchArticle and InitScreen run.
        /// </summary>
        private ShopConfig _shop;
        /// <summary>
        /// The article handed in by the caller. It is changed only through CopyFrom: once after a
        /// fetch that found the article, and again when a save closes the page.
        /// </summary>
        private Article _article;
        /// <summary>
        /// Null until the await in FetchArticle returns, and both the Save command's can-execute
        /// check and ShowArticle's null test rely on that. After the fetch it holds either the
        /// first returned article or a new empty Article when the API returned none.
        /// </summary>
        private Article _editedArticle;
        Button _btnSave;
        Button _btnClose;
        Image _btnLink;
        Label _articleName;
        Label _articleNumber;
        Label _articleSupplierNumber;
        Label _articleEAN;
        Label _articlePrice;
        Label _articlePseudoPrice;
        Label _articleTax;
        Switch _articleActive, _articleHighlight, _articleLastStock, _articleShippingFree;
        Entry _articleShippingTimeSW5;
        Label _articleShippingTimeSW6;
        SfNumericUpDown _articleInStock;
        CachedImage image;
        #endregion


        public ArticleEditPage(string title, ShopConfig shop, Article article)
        {
            _shop = shop;
            _article = article;
            // Started without awaiting, so the constructor goes on into InitScreen while the
            // request is pending. The rest of FetchArticle runs later against the controls
            // InitScreen created. The lookup key is the article number, not the article id.
            FetchArticle(article.ArticleNumber);
            Title = title;
            InitScreen();
        }


        // Funktionen
        private async void FetchArticle(string articleNumber)
        {
            ArticleData articleData = await Api.getArticles(_shop.ShopId, articleNumber, true);
            _editedArticle = new Article();
            // With several matches only the first is used. With none, the page binds to a blank
            // Article and the caller's article is left as it was, yet Save still becomes enabled
            // because the blank object is not null.
            if (articleData.Data.Count > 0)
            {
                _editedArticle = articleData.Data[0];
                _article.CopyFrom(_editedArticle);
            }
            // Setting the context here is what fills every bound control; before this point the
            // labels and inputs show nothing, and Save is disabled.
            BindingContext = _editedArticle;
            ((Command)_btnSave.Command).ChangeCanExecute();
        }
        private void InitScreen()
        {
            // One font size is picked for the whole page: the tablet setting on tablets and the
            // phone setting on every other idiom. The name label uses it plus 2 and the stock
            // input uses it plus 8.
            var fontsize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig;

            _btnSave = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.FromHex(Settings.colorBorder),
                BackgroundColor = Color.FromHex(Settings.colorAccent),
                TextColor = Color.FromHex(Settings.colorTextInverse),
                FontSize = fontsize,
                Text = "Speichern".L10n(),
                Command = new Command(() =>
                {
                    // Sends the edited copy, which the bound controls write into, rather than the
                    // original passed to the constructor. Save stays disabled until FetchArticle
                    // has made that copy.
                    UpdateArticle(_editedArticle);
                }, () => _editedArticle != null)
            };
            _btnClose = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Abbrechen".L10n(),
                BorderColor = Color.FromHex(Settings.colorAccent),
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                TextColor = Color.FromHex(Settings.colorAccent),
                BorderWidth = 1,
                FontSize = fontsize,
                FontAttributes = FontAttributes.Bold,
                Command = new Command(() =>
                {
                    // Passing true skips the copy back into the caller's article, so changes made
                    // in the controls remain only on the fetched object.
                    CloseDetailPage(true);
                })
            };

            _articleName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = fontsize + 2,
                TextColor = Color.FromHex(Settings.colorTextInverse),
                Padding = new Thickness(10, 10, 10, 10),
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 2,
                MinimumHeightRequest = 75
            };
            _articleName.SetBinding(Label.TextProperty, "ArticleName");
            _btnLink = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 10, 0),
                Source = "icon_link",
            };
            var linkTapped = new TapGestureRecognizer();
            linkTapped.Tapped += (s, e) =>
            {
                // Reads the field at tap time, so a tap before the fetch finishes passes null and
                // ShowArticle does nothing.
                ShowArticle(_editedArticle);
            };
            _btnLink.GestureRecognizers.Add(linkTapped);
            _articleNumber = new Label { FontAttributes = FontAttributes.Bold, FontSize = fontsize, TextColor = Color.FromHex(Settings.colorText) };
            _articleNumber.SetBinding(Label.TextProperty, "ArticleNumber");
            _articleSupplierNumber = new Label { FontAttributes = FontAttributes.None, FontSize = fontsize, TextColor = Color.FromHex(Settings.colorText) };
            _articleSupplierNumber.SetBinding(Label.TextProperty, "SupplierNumber");
            _articleEAN = new Label { FontAttributes = FontAttributes.None, FontSize = fontsize, TextColor = Color.FromHex(Settings.colorText) };
            _articleEAN.SetBinding(Label.TextProperty, "EAN");
            _articlePrice = new Label { FontAttributes = FontAttributes.None, FontSize = fontsize, TextColor = Color.FromHex(Settings.colorText) };
            // If PriceFormatted is numeric, N0 rounds it to a whole number with the current
            // culture's group separators and appends a space and the shop's currency symbol. For
            // example, 1234.4 becomes "1,234" plus the symbol under an English culture. A string
            // value ignores the format and is shown as it is, followed by the symbol.
            _articlePrice.SetBinding(Label.TextProperty, new Binding("PriceFormatted", stringFormat: "{0:N0} " + _shop.CurrencySymbol));
            _articlePseudoPrice = new Label { FontAttributes = FontAttributes.None, FontSize = fontsize, TextColor = Color.FromHex(Settings.colorGray) };
            // Same format as the price, shown in gray to set it apart from the real price.
            _articlePseudoPrice.SetBinding(Label.TextProperty, new Binding("PseudoPriceFormatted", stringFormat: "{0:N0} " + _shop.CurrencySymbol));
            _articleTax = new Label { FontAttributes = FontAttributes.None, FontSize = fontsize, TextColor = Color.FromHex(Settings.colorText) };
            _articleTax.SetBinding(Label.TextProperty, "TaxFormatted");
            _articleActive = new Switch { OnColor = Color.FromHex(Settings.colorPrimary), ThumbColor = Color.FromHex(Settings.colorLightPrimary) };
            _articleActive.SetBinding(Switch.IsToggledProperty, "Active");
            _articleHighlight = new Switch { OnColor = Color.FromHex(Settings.colorPrimary), ThumbColor = Color.FromHex(Settings.colorLightPrimary) };
            _articleHighlight.SetBinding(Switch.IsToggledProperty, "Highlight");
            _articleLastStock = new Switch { OnColor = Color.FromHex(Settings.colorPrimary), ThumbColor = Color.FromHex(Settings.colorLightPrimary) };
            _articleLastStock.SetBinding(Switch.IsToggledProperty, "LastStock");
            _articleShippingFree = new Switch { OnColor = Color.FromHex(Settings.colorPrimary), ThumbColor = Color.FromHex(Settings.colorLightPrimary) };
            _articleShippingFree.SetBinding(Switch.IsToggledProperty, "ShippingFree");
            _articleShippingTimeSW5 = new Entry { FontAttributes = FontAttributes.None, FontSize = fontsize, BackgroundColor = Color.FromHex(Settings.colorBackground), TextColor = Color.FromHex(Settings.colorText), WidthRequest = 150, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            // The entry and the label below are both bound to ShippingTime. KeyboardFlags.None
            // turns on no suggestions, spellcheck or capitalisation for the entry.
            _articleShippingTimeSW5.SetBinding(Entry.TextProperty, "ShippingTime");
            _articleShippingTimeSW6 = new Label { FontAttributes = FontAttributes.None, FontSize = fontsize, BackgroundColor = Color.FromHex(Settings.colorBackground), TextColor = Color.FromHex(Settings.colorText) };
            _articleShippingTimeSW6.SetBinding(Label.TextProperty, "ShippingTime");
            Extensions.TitleInput(this, "Lieferzeit (Tage)".L10n(), _articleShippingTimeSW5, fontsize).IsVisible = false;
            var shippingTimeSw6 = Extensions.TitleInput(this, "Lieferzeit".L10n(), _articleShippingTimeSW6, fontsize);
            // The read-only shipping time row is placed in the content below but starts hidden, so
            // it takes no space unless something makes it visible.
            shippingTimeSw6.IsVisible = false;
            // Zero decimal digits and no group separator make the stock show as a plain whole
            // number such as 1200 rather than 1,200.0.
            _articleInStock = new SfNumericUpDown { FontAttribute = FontAttributes.None, FontSize = fontsize + 8, BackgroundColor = Color.FromHex(Settings.colorBackgroundButton), TextColor = Color.FromHex(Settings.colorText), TextAlignment = TextAlignment.End, WidthRequest = 180, MaximumDecimalDigits = 0, EnableGroupSeparator = false };
            _articleInStock.SetBinding(SfNumericUpDown.ValueProperty, "InStock");
            // Loaded images stay cached for seven days. A failed load is retried up to three
            // times, 250 ms apart, before the error icon is shown.
            image = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 150,
                HeightRequest = 150,
                Margin = new Thickness(10),
                Aspect = Aspect.AspectFit,
                CacheDuration = TimeSpan.FromDays(7),
                RetryCount = 3,
                RetryDelay = 250,
                LoadingPlaceholder = "icon_loading",
                ErrorPlaceholder = "icon_error",
            };
            image.SetBinding(CachedImage.SourceProperty, "Image");
            // The stock input and the switches sit in their own framed block to set them apart as
            // the fields staff can change.
            var stockLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                Spacing = 3,
                Children =
                    {
                        Extensions.TitleInput(this, "Lagerbestand".L10n(), _articleInStock, fontsize),
                        Extensions.TitleInput(this, "Aktiv".L10n(), _articleActive, fontsize),
                        Extensions.TitleInput(this, "Hervorheben".L10n(), _articleHighlight, fontsize),
                        Extensions.TitleInput(this, "Abverkauf".L10n(), _articleLastStock, fontsize),
                        Extensions.TitleInput(this, "Versandkostenfrei".L10n(), _articleShippingFree, fontsize)
                    }
            };
            var content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 5,
                Children = {
                        new StackLayout
                        {
                            // The name and the link icon share one highlighted row. The name label
                            // fills the width and wraps to at most two lines, while the icon keeps
                            // its size at the end.
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
                            Children =
                            {
                                _articleName, _btnLink
                            }
                        },
                        Extensions.TitleInput(this, "Artikelnummer".L10n(), _articleNumber, fontsize),
                        Extensions.TitleInput(this, "Herstellernummer".L10n(), _articleSupplierNumber, fontsize),
                        Extensions.TitleInput(this, "EAN".L10n(), _articleEAN, fontsize),
                        Extensions.TitleInput(this, "Preis".L10n(), _articlePrice, fontsize),
                        Extensions.TitleInput(this, "Pseudopreis".L10n(), _articlePseudoPrice, fontsize),
                        Extensions.TitleInput(this, "Steuer".L10n(), _articleTax, fontsize),
                        shippingTimeSw6,
                        new Frame
                        {
                            HasShadow = false,
                            BackgroundColor = Color.FromHex(Settings.colorBackground),
                            BorderColor = Color.FromHex(Settings.colorBorder),
                            Margin = new Thickness(5,10,5,0),
                            Padding = new Thickness(0, 0, 0, 10),
                            Content = stockLayout
                        },
                        image
                    }
            };
            // Cancel comes first and Save second, and both fill and expand, so they share the
            // row's width.
            var footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(10, 10, 10, 10),
                Spacing = 10,
                Children = { _btnClose, _btnSave }
            };
            // Only the scroll view scrolls. The empty frame between it and the footer expands to
            // take the leftover height, which keeps the buttons at the bottom of the page even
            // when the content is short.
            var page = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                Spacing = 0,
                Children = {
                    new ScrollView { Content = content },
                    new Frame { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex(Settings.colorBackground), HasShadow = false },
                    footer
                }
            };
            Content = page;
        }
        void ShowArticle(Article article)
        {
            // Opens a browser only for a non-null article with a non-empty Url. The Launcher call
            // is not awaited, so the page does not wait for the browser to open.
            if (article != null && article.Url != null && article.Url != "")
            {
                Launcher.OpenAsync(new Uri(article.Url));
            }
        }
        async void CloseDetailPage(bool cancelEdit = false)
        {
            // The save path passes false, so the fetched object, with whatever the bound controls
            // changed, goes to the caller's article's CopyFrom before the page is popped.
            if (!cancelEdit)
            {
                _article.CopyFrom(_editedArticle);
            }
            // The page is expected to be on the modal stack; PopModalAsync removes the top modal
            // page.
            await Navigation.PopModalAsync();
        }
        async void UpdateArticle(Article article)
        {
            // The loading overlay covers the screen while the update request runs. It is hidden
            // once the request completes, and then the page closes and copies the edits back.
            UserDialogs.Instance.ShowLoading();
            await Api.updateArticle(article.ArticleId, article);
            UserDialogs.Instance.HideLoading();
            CloseDetailPage();
        }
    }
}
