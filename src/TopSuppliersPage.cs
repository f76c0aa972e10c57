/*
 * Shows a shop's top suppliers in a Syncfusion SfListView, with a row of period buttons below the
 * list and a sort toggle in the header. The fields _range and _sortMode hold the current choice.
 * The period buttons, the sort toggle and the refresh toolbar item each update them and call
 * FetchData. FetchData loads TopSupplierData from Api.getTopSuppliers while a loading indicator is
 * shown, hands it the shop and replaces the list's items. The constructor builds the screen before
 * the first fetch, because FetchData writes into _suppliersList.
 */
using System;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Helper;
using Syncfusion.ListView.XForms;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace ShopManager
{
    public class TopSuppliersPage : BaseContentPage
    {
        // MARK: private members

        private ShopConfig _shop;

        /// <summary>
        /// Holds the most recent answer returned by Api.getTopSuppliers.
        /// </summary>
        private TopSupplierData _suppliers;

        private SfListView _suppliersList;
        private Button _sortButton;

        /// <summary>
        /// Period key sent to the API. It starts as "today", matching the preselected button and
        /// FetchData's default. The buttons use the keys all, month, week, day, yesterday and
        /// today.
        /// </summary>
        private string _range = "today";
        /// <summary>
        /// false sorts by turnover (button label "Umsatz"), true by count (label "Anzahl").
        /// </summary>
        private bool _sortMode = false;

        // MARK: constructor

        public TopSuppliersPage(string title, ShopConfig shop)
        {
            _shop = shop;
            Title = title;

            InitScreen();
            FetchData();
        }

        /// <summary>
        /// Async void, so callers cannot await it; quick taps can start overlapping fetches, and an
        /// answer for a period or sort mode that is no longer selected is dropped.
        /// </summary>
        private async void FetchData(string range = "today", bool sortMode = false)
        {
            UserDialogs.Instance.ShowLoading();

            _suppliers = await Api.getTopSuppliers(_shop.ShopId, range, sortMode);
            // Example: the user taps "week" and then "day". When the week answer arrives, range is
            // "week" but _range is "day", so the method returns before touching the list.
            if (range != _range || sortMode != _sortMode)
                return;
            _suppliers.UpdateShop(_shop);

            // The supplier data is wrapped in a Syncfusion DataSource, and its DisplayItems become
            // the list's rows.
            var ds = new DataSource
            {
                Source = _suppliers.Data,
            };

            _suppliersList.ItemsSource = null;
            _suppliersList.ItemsSource = ds.DisplayItems;

            UserDialogs.Instance.HideLoading();
        }

        private void InitScreen()
        {
            var refreshItem = new ToolbarItem
            {
                IconImageSource = "icon_refresh",
                Command = new Command(() => {
                    // Refresh fetches again with the period and sort mode currently selected.
                    FetchData(_range, _sortMode);
                })
            };
            ToolbarItems.Add(refreshItem);

            var template = new DataTemplate(() => {
                // Each row cell is created with the page's shop.
                return new SupplierViewCell(_shop);
            });

            _suppliersList = new SfListView
            {
                BackgroundColor = Color.FromHex(Settings.colorBackgroundListLight),
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = template,
                ItemSize = Device.Idiom == TargetIdiom.Tablet ? 90 : 60,
                AutoFitMode = AutoFitMode.Height,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None
            };

            var buttonHeight = 50;
            // Period buttons are 40 high on iOS phones and 50 everywhere else.
            if (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS)
            {
                buttonHeight = 40;
            }

            // The buttons are added from the longest period to today. Each Index is the period key
            // passed to the API.
            var pushlist = new PushButtons(StackOrientation.Horizontal);
            pushlist.Add(new PushButton
            {
                Index = "all",
                Text = "Alle".L10n(),
                HeightRequest = buttonHeight,
                DeselectedColor = Color.FromHex(Settings.colorBackgroundButton),
                DeselectedTextColor = Color.FromHex(Settings.colorAccent),
                SelectedColor = Color.FromHex(Settings.colorDarkPrimary),
                SelectedTextColor = Color.White,
                FontSize = 12
            });
            pushlist.Add(new PushButton
            {
                Index = "month",
                Text = "12 " + "Monate".L10n(),
                HeightRequest = buttonHeight,
                DeselectedColor = Color.FromHex(Settings.colorBackgroundButton),
                DeselectedTextColor = Color.FromHex(Settings.colorAccent),
                SelectedColor = Color.FromHex(Settings.colorDarkPrimary),
                SelectedTextColor = Color.White,
                FontSize = 12
            });
            pushlist.Add(new PushButton
            {
                Index = "week",
                Text = "8 " + "Wochen".L10n(),
                HeightRequest = buttonHeight,
                DeselectedColor = Color.FromHex(Settings.colorBackgroundButton),
                DeselectedTextColor = Color.FromHex(Settings.colorAccent),
                SelectedColor = Color.FromHex(Settings.colorDarkPrimary),
                SelectedTextColor = Color.White,
                FontSize = 12
            });
            pushlist.Add(new PushButton
            {
                Index = "day",
                Text = "7 " + "Tage".L10n(),
                HeightRequest = buttonHeight,
                DeselectedColor = Color.FromHex(Settings.colorBackgroundButton),
                DeselectedTextColor = Color.FromHex(Settings.colorAccent),
                SelectedColor = Color.FromHex(Settings.colorDarkPrimary),
                SelectedTextColor = Color.White,
                FontSize = 12
            });
            pushlist.Add(new PushButton
            {
                Index = "yesterday",
                Text = "Gestern".L10n(),
                HeightRequest = buttonHeight,
                DeselectedColor = Color.FromHex(Settings.colorBackgroundButton),
                DeselectedTextColor = Color.FromHex(Settings.colorAccent),
                SelectedColor = Color.FromHex(Settings.colorDarkPrimary),
                SelectedTextColor = Color.White,
                FontSize = 12
            });
            pushlist.Add(new PushButton
            {
                Index = "today",
                Text = "Heute".L10n(),
                HeightRequest = buttonHeight,
                DeselectedColor = Color.FromHex(Settings.colorBackgroundButton),
                DeselectedTextColor = Color.FromHex(Settings.colorAccent),
                SelectedColor = Color.FromHex(Settings.colorDarkPrimary),
                SelectedTextColor = Color.White,
                FontSize = 12,
                Pressed = true
            });

            pushlist.Padding = new Thickness(0, 10, 0, 0);
            // The handler is appended, so any handler already on SelectedAction is kept. _range is
            // set before the fetch, so FetchData's staleness check compares against the new
            // period.
            pushlist.SelectedAction = pushlist.SelectedAction + ((obj) => {
                if (obj == null) return;
                var button = (PushButton)obj;

                _range = button.Index;
                FetchData(_range, _sortMode);
            });

            _sortButton = new Button
            {
                Padding = new Thickness(5, 0),
                BorderWidth = 1,
                BorderColor = Color.FromHex(Settings.colorBackgroundButton),
                Text = "Umsatz".L10n(),
                Command = new Command(() => {
                    // The mode flips first, so the fetch uses the new value. The label changes at
                    // once, not when the data arrives.
                    _sortMode = !(_sortMode);
                    FetchData(_range, _sortMode);
                    _sortButton.Text = _sortMode ? "Anzahl".L10n() : "Umsatz".L10n();
                })
            };

            var mainLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            // From top to bottom: the shop name header carrying the sort button, the supplier
            // list, and then the period buttons.
            mainLayout.Children.Add(this.ShopNameView(_shop, _sortButton));
            mainLayout.Children.Add(_suppliersList);
            mainLayout.Children.Add(pushlist);
            Content = mainLayout;
        }
    }
}
