/*
 * Lists a shop's top customers for a selectable period and opens a customer's details page when a
 * row is tapped. The period is kept in _range. The period buttons and the refresh toolbar item set
 * or reuse it and call FetchData, which applies a response only if its period still equals _range.
 * Rows are drawn by a CustomerViewCell for the same shop. A tap pushes a CustomerDetailsPage for
 * the tapped customer's number onto the navigation stack.
 */
using System;
using Acr.UserDialogs;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ShopManager
{   
    public class TopCustomersPage : BaseContentPage
    {
        private ShopConfig _shop;
        /// <summary>
        /// Latest response, assigned even when it is then dropped as stale.
        /// </summary>
        private TopCustomerData _customers;
        private SfListView _customersList;
        /// <summary>
        /// Starts as "today", matching the initially pressed button and the constructor's first
        /// fetch.
        /// </summary>
        private string _range = "today";
        public TopCustomersPage(string title, ShopConfig shop)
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
        private async void FetchData(string range = "today")
        {
            UserDialogs.Instance.ShowLoading();

            _customers = await Api.getTopCustomers(_shop.ShopId, range);
            // An answer for a period that is no longer selected is dropped; the fetch for the
            // selected one fills the list and hides the dialog.
            if (range != _range)
                return;
            // Runs only for a response whose period is still selected, before its Data is wrapped
            // for display.
            _customers.UpdateShop(_shop);
            var source = new DataSource { Source = _customers.Data };
            // Nulling ItemsSource before assigning the new DisplayItems swaps the list contents
            // wholesale.
            _customersList.ItemsSource = null;
            _customersList.ItemsSource = source.DisplayItems;
            UserDialogs.Instance.HideLoading();
        }

        private void InitScreen()
        {
            ToolbarItem refreshToolbarItem = new ToolbarItem
            {
                IconImageSource = "icon_refresh",
                Command = new Command(() => FetchData(_range))
            };
            ToolbarItems.Add(refreshToolbarItem);

            var customerTemplate = new DataTemplate(() =>
            {
                return new CustomerViewCell(_shop);
            });
            _customersList = new SfListView()
            {
                BackgroundColor = Color.FromHex(Settings.colorBackgroundListLight),
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = customerTemplate,
                ItemSize = (Device.Idiom == TargetIdiom.Tablet ? 100 : 60),
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single
            };
            // A tap selects the customer (SelectionMode.Single); it reads only the first added item.
            _customersList.SelectionChanged += (sender, e) =>
            {
                ShowCustomer(e.AddedItems[0] as TopCustomer);
            };

            // Period buttons are 40 high on iPhones and 50 elsewhere.
            var height = 50;
            if (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS)
            {
                height = 40;
            }
            
            // Index values are the range keys sent to Api.getTopCustomers; the texts are localized
            // labels. Only "today" starts pressed, in step with _range.
            var pushButtons = new PushButtons(StackOrientation.Horizontal);
            pushButtons.Add(new PushButton(){Index = "all", Text = "Alle".L10n(), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12 });
            pushButtons.Add(new PushButton(){Index = "month", Text = "12 " + "Monate".L10n(), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12 });
            pushButtons.Add(new PushButton(){Index = "week", Text = "8 " + "Wochen".L10n(), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12 });
            pushButtons.Add(new PushButton(){Index = "day", Text = "7 " + "Tage".L10n(), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12 });
            pushButtons.Add(new PushButton(){Index = "yesterday", Text = "Gestern".L10n(), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12 });
            pushButtons.Add(new PushButton(){Index = "today", Text = "Heute".L10n(), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12, Pressed = true });
            pushButtons.Padding = new Thickness(0, 10, 0, 0);
            // Storing the period before fetching lets FetchData drop responses from earlier,
            // still-running requests.
            pushButtons.SelectedAction += (obj) =>
            {
                if (obj == null) return;
                var button = (PushButton)obj;
                _range = button.Index;
                FetchData(_range);
            };
            
            // ShopNameView gets null as its second argument, so the header carries no extra
            // control here.
            var mainLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    this.ShopNameView(_shop, null),
                    _customersList,
                    pushButtons
                }
            };

            Content = mainLayout;
        }

        /// <summary>
        /// Opens the details page and then clears the selection in every case. For number "1042",
        /// the title is the localized word followed by " #1042", and the same number is the key
        /// that page fetches with.
        /// </summary>
        private void ShowCustomer(TopCustomer customer)
        {
            if (customer != null)
            {
                Navigation.PushAsync(new CustomerDetailsPage("Kunde".L10n() + " #" + customer.Number, _shop, customer.Number));
            }

            _customersList.SelectedItems.Clear();
        }
    }
}
