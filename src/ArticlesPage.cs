using System;
using Acr.UserDialogs;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace ShopManager
{
    /// <summary>
    /// Lists and searches a shop's articles; a tapped article opens ArticleEditPage, which is
    /// modal because it closes itself with PopModalAsync.
    /// </summary>
    public class ArticlesPage : BaseContentPage
    {
        private ShopConfig _shop;
        private ArticleData _articles;
        private SfListView _articlesList;
        private SearchBar _searchBar;

        public ArticlesPage(string title, ShopConfig shop)
        {
            _shop = shop;
            Title = title;

            InitScreen();
        }

        /// <summary>
        /// Loads again each time the page shows, so an article saved in ArticleEditPage shows its
        /// new values.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            FetchData(_searchBar.Text ?? "");
        }

        private async void FetchData(string query)
        {
            UserDialogs.Instance.ShowLoading();

            _articles = await Api.getArticles(_shop.ShopId, query);
            // An answer for a search text that has since changed is dropped; the fetch for the
            // current text fills the list and hides the dialog.
            if (query != (_searchBar.Text ?? ""))
                return;
            _articles.UpdateShop(_shop);
            var source = new DataSource { Source = _articles.Data };
            _articlesList.ItemsSource = null;
            _articlesList.ItemsSource = source.DisplayItems;

            UserDialogs.Instance.HideLoading();
        }

        private void InitScreen()
        {
            _searchBar = new SearchBar
            {
                BackgroundColor = Color.FromHex(Settings.colorBackgroundListLight),
                TextColor = Color.FromHex(Settings.colorText),
                PlaceholderColor = Color.FromHex(Settings.colorGray),
                CancelButtonColor = Color.FromHex(Settings.colorGray),
                Placeholder = L10nExtension.L10n("Suche (Artikelname/Artikelnr.)")
            };
            // Same rule as the order search: one to three characters send no request.
            _searchBar.TextChanged += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length < 4)
                    return;
                FetchData(e.NewTextValue ?? "");
            };

            _articlesList = new SfListView
            {
                BackgroundColor = Color.FromHex(Settings.colorBackgroundListLight),
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(() => new ArticlesEditViewCell(_shop)),
                ItemSize = Device.Idiom == TargetIdiom.Tablet ? 90 : 75,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single
            };
            _articlesList.SelectionChanged += (sender, e) =>
            {
                var article = e.AddedItems[0] as Article;
                Navigation.PushModalAsync(new ArticleEditPage(article.ArticleName, _shop, article));
                _articlesList.SelectedItems.Clear();
            };

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    this.ShopNameView(_shop),
                    _searchBar,
                    _articlesList
                }
            };
        }
    }
}
