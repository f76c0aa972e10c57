/*
 * Lists a shop's top articles for a selectable period and sort mode, and opens an article's URL
 * when it is tapped. The fields _range and _sortMode hold the current selection. The period
 * buttons, the sort button and the refresh toolbar item each update or reuse them and then call
 * FetchData with their values. After the await, FetchData compares its arguments with these
 * fields, so only a response matching the current selection replaces the list's items. Rows are
 * drawn by an ArticlesViewCell built for the same shop.
 */
using System;
using Acr.UserDialogs;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ShopManager
{   
    public class TopArticlesPage : BaseContentPage
    {
        private ShopConfig _shop;
        /// <summary>
        /// Latest response received. It is assigned on every fetch, even when that response is then
        /// dropped as stale.
        /// </summary>
        private TopArticleData _articles;
        private SfListView _articlesList;
        private Button _sortButton;
        /// <summary>
        /// Starts as "today", matching the button created with Pressed = true and the constructor's
        /// first fetch.
        /// </summary>
        private string _range = "today";
        /// <summary>
        /// False shows the "Umsatz" label on the sort button and true shows "Anzahl"; the flag
        /// itself is passed to Api.getTopArticles.
        /// </summary>
        private bool _sortMode;
        public TopArticlesPage(string title, ShopConfig shop)
        {
            _shop = shop;
            Title = title;

            InitScreen();
            FetchData("today");
        }

        /// <summary>
        /// Async void; a failed request comes back from the Api as an empty list, so the loading
        /// dialog is hidden either way.
        /// </summary>
        private async void FetchData(string range = "today", bool sortMode = false)
        {
            UserDialogs.Instance.ShowLoading();

            _articles = await Api.getTopArticles(_shop.ShopId, range, sortMode);
            // An answer for a period or sort mode that is no longer selected is dropped; the fetch
            // for the selected one fills the list and hides the dialog.
            if (range != _range || sortMode != _sortMode)
                return;
            // Runs only on an accepted response, before its Data is wrapped for display.
            _articles.UpdateShop(_shop);
            var source = new DataSource { Source = _articles.Data };
            // Clearing ItemsSource and then assigning DisplayItems of a new DataSource replaces
            // the whole list instead of merging into the previous view.
            _articlesList.ItemsSource = null;
            _articlesList.ItemsSource = source.DisplayItems;
            UserDialogs.Instance.HideLoading();
        }

        private void InitScreen()
        {
            // Refresh repeats the request for the current period and sort mode, read at tap time.
            ToolbarItem refreshToolbarItem = new ToolbarItem
            {
                IconImageSource = "icon_refresh",
                Command = new Command(() => FetchData(_range, _sortMode))
            };
            ToolbarItems.Add(refreshToolbarItem);
            
            var articleTemplate = new DataTemplate(() =>
            {
                return new ArticlesViewCell(_shop);
            });
            // ItemSize is 90 on tablets and 60 elsewhere as a starting size; DynamicHeight lets
            // each row grow to fit its cell.
            _articlesList = new SfListView()
            {
                BackgroundColor = Color.FromHex(Settings.colorBackgroundList),
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = articleTemplate,
                ItemSize = (Device.Idiom == TargetIdiom.Tablet ? 90 : 60),
                AutoFitMode = AutoFitMode.DynamicHeight,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single
            };
            // A tap selects the article (SelectionMode.Single); AddedItems[0] assumes at least one
            // added item.
            _articlesList.SelectionChanged += (sender, e) =>
            {
                ShowArticle(e.AddedItems[0] as TopArticle);
            };
            _articlesList.ItemsSource = null;

            // Period buttons are 40 high on iPhones and 50 everywhere else.
            var height = 50;
            if (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS)
            {
                height = 40;
            }
            
            // Each button's Index is the range key stored in _range and sent to the Api. The
            // visible texts are separate localized labels; for example, Index "day" is shown as "7
            // " plus the localized word.
            var pushButtons = new PushButtons(StackOrientation.Horizontal);
            pushButtons.Add(new PushButton(){Index = "all", Text = "Alle".L10n(), HeightRequest = height, FontSize = 12, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White });
            pushButtons.Add(new PushButton(){Index = "month", Text = "12 " + "Monate".L10n(), HeightRequest = height, FontSize = 12, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White });
            pushButtons.Add(new PushButton(){Index = "week", Text = "8 " + "Wochen".L10n(), HeightRequest = height, FontSize = 12, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White });
            pushButtons.Add(new PushButton(){Index = "day", Text = "7 " + "Tage".L10n(), HeightRequest = height, FontSize = 12, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White });
            pushButtons.Add(new PushButton(){Index = "yesterday", Text = "Gestern".L10n(), HeightRequest = height, FontSize = 12, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White });
            pushButtons.Add(new PushButton(){Index = "today", Text = "Heute".L10n(), HeightRequest = height, FontSize = 12, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, Pressed = true });
            pushButtons.Padding = new Thickness(0, 10, 0, 0);
            // A null selection is ignored. Otherwise the period is stored before fetching, so the
            // stale check in FetchData accepts this request and drops any earlier one still
            // running.
            pushButtons.SelectedAction += (obj) =>
            {
                if (obj == null) return;
                var button = (PushButton)obj;
                _range = button.Index;
                FetchData(_range, _sortMode);
            };

            _sortButton = new Button
            {
                BorderWidth = 1,
                BorderColor = Color.FromHex(Settings.colorBackgroundButton),
                Padding = new Thickness(5, 0, 5, 0),
                Text = "Umsatz".L10n(),
                Command = new Command(() =>
                {
                    // The flag flips before FetchData, so the request uses the new mode. The label
                    // is set afterwards to match: at start, false shows "Umsatz", and one tap
                    // shows "Anzahl".
                    _sortMode = !_sortMode;
                    FetchData(_range, _sortMode);
                    _sortButton.Text = _sortMode ? "Anzahl".L10n() : "Umsatz".L10n();
                })
            };

            // The sort button enters the layout only as ShopNameView's second argument. The period
            // buttons sit below the list.
            var mainLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    this.ShopNameView(_shop, _sortButton),
                    _articlesList,
                    pushButtons
                }
            };

            this.Content = mainLayout;
        }

        /// <summary>
        /// The URL is opened only when it is neither null nor empty. The selection is cleared in
        /// every case so the tapped row does not stay marked.
        /// </summary>
        private void ShowArticle(TopArticle article)
        {
            if (article != null && article.Url != null && article.Url != "")
            {
                Launcher.OpenAsync(new Uri(article.Url));
            }

            _articlesList.SelectedItems.Clear();
        }
    }
}
