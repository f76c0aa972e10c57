/*
 * Shows a shop's orders in a list that can be searched and filtered, and opens an order's detail
 * page when one is tapped. The constructor builds the screen first, then starts the first order
 * load and the loading of the state lists; neither is awaited. The refresh button, the search bar
 * and the filter popup all end in FetchData, which sends the current text and the shared
 * selectedFilters to the Api. In the filter popup each filter has a button that opens a dialog
 * picker filled from a state list. A picker's choice is written into selectedFilters at once, but
 * the list reloads only when the popup's accept or decline button is pressed.
 */
using System;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AutoSizeMode = Syncfusion.XForms.PopupLayout.AutoSizeMode;

namespace ShopManager
{
	public class OrdersPage : BaseContentPage
	{
		/// <summary>
		/// The shop whose orders are listed; its ShopId goes with every order request, and the
		/// loaded data receives it through UpdateShop.
		/// </summary>
		private ShopConfig _shop;
		/// <summary>
		/// Holds the order response of the last request to return; the list is built from its Data.
		/// </summary>
		private OrderData _orders;
		private SfListView _ordersList;
		/// <summary>
		/// One dialog picker per filter. They sit in the page's stack but appear only when an
		/// Open...Picker method sets IsOpen; the delivery picker is added only for Shopware 6
		/// shops.
		/// </summary>
		private Syncfusion.SfPicker.XForms.SfPicker dispatchPicker;
		private Syncfusion.SfPicker.XForms.SfPicker orderStatusPicker;
		private Syncfusion.SfPicker.XForms.SfPicker paymentPicker;
		private Syncfusion.SfPicker.XForms.SfPicker paymentStatusPicker;
		private Syncfusion.SfPicker.XForms.SfPicker deliveryStatusPicker;
		private Button filterButton;
		private SearchBar searchBar;
		
		/// <summary>
		/// State lists behind the pickers, null until GetShopStates loads them; deliveryStates
		/// stays null for shops other than Shopware 6, which never show the delivery row.
		/// </summary>
		private StatesData dispatchStates;
		private StatesData orderStates;
		private StatesData paymentStates;
		private StatesData paymentMeans;
		private StatesData deliveryStates;
		/// <summary>
		/// One SelectedFilters object for the page's lifetime: picker handlers write into it, the
		/// popup's buttons bind to it and every FetchData call sends it. A choice is therefore kept
		/// across popups until the decline button clears it.
		/// </summary>
		private SelectedFilters selectedFilters = new SelectedFilters();
		/// <summary>
		/// Counts started fetches so FetchData can tell a stale answer from the current one.
		/// </summary>
		private int fetchCount;

		public OrdersPage(string title, ShopConfig shop)
		{
			_shop = shop;

			Title = title;

			// Must run first: FetchData writes to _ordersList and GetShopStates enables
			// filterButton, and both are created here.
			InitScreen();

			// Neither call is awaited, so the orders and the state lists load side by side while
			// the page is already shown.
			FetchData("", selectedFilters);
			GetShopStates();
		}

		/// <summary>
		/// Loads the state lists that back the filter pickers, one request after another. A list
		/// that is already loaded is kept as it is. The delivery list is loaded only for Shopware 6
		/// shops. Each Open...Picker method reads one of these fields, so the filter button stays
		/// disabled until the lists have arrived.
		/// </summary>
		private async void GetShopStates()
		{
			if (dispatchStates == null)
			{
				dispatchStates = await Api.getStates("dispatch");
			}

			if (orderStates == null)
			{
				orderStates = await Api.getStates("state");
			}

			if (paymentStates == null)
			{
				paymentStates = await Api.getStates("payment");
			}

			if (paymentMeans == null)
			{
				paymentMeans = await Api.getStates("paymentmeans");
			}

			if (Api.IsShopware6 && deliveryStates == null)
			{
				deliveryStates = await Api.getStates("delivery");
			}
			filterButton.IsEnabled = true;
		}

		/// <summary>
		/// Reloads the order list from the server using the given search text and filters, showing
		/// a loading dialog while the request runs. Because this is async void, the constructor,
		/// the refresh button and the search bar do not wait for it. Several calls can therefore
		/// overlap; only the answer to the latest call is shown, and its call hides the dialog.
		/// </summary>
		private async void FetchData(string search, SelectedFilters filters)
		{
			UserDialogs.Instance.ShowLoading();
			// Example: calls A and B take fetch 1 and 2; if A's answer arrives after B started, 1
			// differs from fetchCount 2, and A stops below without binding or hiding the dialog.
			var fetch = ++fetchCount;
			
			_orders = await Api.getOrders(_shop.ShopId, search, filters);
			if (fetch != fetchCount)
				return;
			_orders.UpdateShop(_shop);
			
			// A fresh DataSource wraps the new order collection, and the list binds to its
			// DisplayItems view rather than to the raw data.
			DataSource source = new DataSource();
			source.Source = _orders.Data;
			// Clearing ItemsSource first makes the list let go of the previous result before it
			// binds the new view.
			_ordersList.ItemsSource = null;
			_ordersList.ItemsSource = source.DisplayItems;

			UserDialogs.Instance.HideLoading();
		}

		private void InitScreen()
		{
			// Refresh reloads with empty search text but the current filters, even if the search
			// bar still holds text.
			var refreshButton = new ToolbarItem
			{
				IconImageSource = "icon_refresh",
				Command = new Command(() => { FetchData("", selectedFilters); })
			};
			ToolbarItems.Add(refreshButton);
			
			searchBar = new SearchBar
			{
				HorizontalOptions = LayoutOptions.Start,
				BackgroundColor = Color.FromHex(Settings.colorBackgroundListLight),
				TextColor = Color.FromHex(Settings.colorText),
				PlaceholderColor = Color.FromHex(Settings.colorGray),
				CancelButtonColor = Color.FromHex(Settings.colorGray),
				WidthRequest = 275,
				Placeholder = L10nExtension.L10n("Suche (Kunde/Bestellnr.)")
			};

			searchBar.TextChanged += SearchBar_TextChanged;
			
			// Starts disabled; GetShopStates enables it once the state lists are loaded, because
			// the pickers opened from the popup read those lists. Its icon switches between
			// icon_filter_on and icon_filter_off to show whether filters are active.
			filterButton = new Button
			{
				BackgroundColor = Color.FromHex(Settings.colorBackgroundButton),
				TextColor = Color.FromHex(Settings.colorText),
				BorderColor = Color.FromHex(Settings.colorBorder),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
				ImageSource = "icon_filter_off",
				Padding = new Thickness(10,0,10,0),
				Margin = new Thickness(0,0,5,0),
				IsEnabled = false,
				Command = new Command(() => { OpenFiltersDialog(selectedFilters); })
			};
			
			// Rows are 120 high on tablets and 85 elsewhere; with single selection a tap raises
			// SelectionChanged, which opens the order.
			_ordersList = new SfListView
			{
				BackgroundColor = Color.FromHex(Settings.colorBackgroundListLight),
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemTemplate = new DataTemplate(typeof(OrderViewCell)),
				ItemSize = Device.Idiom == TargetIdiom.Tablet ? 120 : 85,
				SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single
			};
			_ordersList.SelectionChanged += (sender, e) =>
			{
				// A tap selects the order (SelectionMode.Single); the first added item is opened.
				ShowOrder(e.AddedItems[0] as Order);
			};

			// Creates the five pickers here, as they are added to the stack below.
			CreatePicker();

			var contentStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};
			
			// Top to bottom: shop name, a row with the search bar and filter button, the order
			// list, then the pickers.
			contentStack.Children.Add(this.ShopNameView(_shop));
			contentStack.Children.Add(new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{ 
					searchBar,
					filterButton
				},
			});
			contentStack.Children.Add(_ordersList);
			contentStack.Children.Add(dispatchPicker);
			contentStack.Children.Add(orderStatusPicker);
			contentStack.Children.Add(paymentPicker);
			contentStack.Children.Add(paymentStatusPicker);
			// Matches GetShopStates and the popup's delivery row, which are also limited to
			// Shopware 6.
			if (Api.IsShopware6)
				contentStack.Children.Add(deliveryStatusPicker);

			Content = contentStack;
		}

		/// <summary>
		/// Builds every picker the same way: a dialog-mode SfPicker that shows each State's
		/// Description, with a footer holding one OK button that only closes it. Each
		/// SelectionChanged handler stores the chosen State in selectedFilters right away, so OK
		/// confirms nothing by itself.
		/// </summary>
		private void CreatePicker()
		{
			var toolbarDispatch = new Grid();
			toolbarDispatch.Children.Add(new Button
			{
				Text = L10nExtension.L10n("OK"),
				Command = new Command(DispatchPicker_OkButtonClicked)
			});
			dispatchPicker = new Syncfusion.SfPicker.XForms.SfPicker
			{
				HeaderText = L10nExtension.L10n("Versandart wählen"),
				PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
				FooterView = toolbarDispatch,
				ShowFooter = true,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectedItemTextColor = Color.FromHex(Settings.colorPrimary),
				UnSelectedItemTextColor = Color.FromHex(Settings.colorText),
				ColumnHeaderTextColor = Color.FromHex(Settings.colorPrimary),
				DisplayMemberPath = "Description"
			};

			dispatchPicker.SelectionChanged += DispatchPicker_SelectionChanged;
			
			var toolbarOrderState = new Grid();
			toolbarOrderState.Children.Add(new Button
			{
				Text = L10nExtension.L10n("OK"),
				Command = new Command(OrderStatusPicker_OkButtonClicked)
			});
			orderStatusPicker = new Syncfusion.SfPicker.XForms.SfPicker
			{
				HeaderText = L10nExtension.L10n("Bestellstatus wählen"),
				PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
				FooterView = toolbarOrderState,
				ShowFooter = true,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectedItemTextColor = Color.FromHex(Settings.colorPrimary),
				UnSelectedItemTextColor = Color.FromHex(Settings.colorText),
				ColumnHeaderTextColor = Color.FromHex(Settings.colorPrimary),
				DisplayMemberPath = "Description"
			};

			orderStatusPicker.SelectionChanged += OrderStatusPicker_SelectionChanged;
			
			var toolbarPayment = new Grid();
			toolbarPayment.Children.Add(new Button
			{
				Text = L10nExtension.L10n("OK"),
				Command = new Command(PaymentPicker_OkButtonClicked)
			});
			paymentPicker = new Syncfusion.SfPicker.XForms.SfPicker
			{
				HeaderText = L10nExtension.L10n("Zahlungsart wählen"),
				PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
				FooterView = toolbarPayment,
				ShowFooter = true,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectedItemTextColor = Color.FromHex(Settings.colorPrimary),
				UnSelectedItemTextColor = Color.FromHex(Settings.colorText),
				ColumnHeaderTextColor = Color.FromHex(Settings.colorPrimary),
				DisplayMemberPath = "Description"
			};

			paymentPicker.SelectionChanged += PaymentPicker_SelectionChanged;

			var toolbarPaymentState = new Grid();
			toolbarPaymentState.Children.Add(new Button
			{
				Text = L10nExtension.L10n("OK"),
				Command = new Command(PaymentStatusPicker_OkButtonClicked)
			});
			paymentStatusPicker = new Syncfusion.SfPicker.XForms.SfPicker
			{
				HeaderText = L10nExtension.L10n("Zahlungsstatus wählen"),
				PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
				FooterView = toolbarPaymentState,
				ShowFooter = true,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectedItemTextColor = Color.FromHex(Settings.colorPrimary),
				UnSelectedItemTextColor = Color.FromHex(Settings.colorText),
				ColumnHeaderTextColor = Color.FromHex(Settings.colorPrimary),
				DisplayMemberPath = "Description"
			};

			paymentStatusPicker.SelectionChanged += PaymentStatusPicker_SelectionChanged;

			var toolbarDeliveryState = new Grid();
			toolbarDeliveryState.Children.Add(new Button
			{
				Text = L10nExtension.L10n("OK"),
				Command = new Command(DeliveryStatusPicker_OkButtonClicked)
			});
			deliveryStatusPicker = new Syncfusion.SfPicker.XForms.SfPicker
			{
				HeaderText = L10nExtension.L10n("Versandstatus wählen"),
				PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
				FooterView = toolbarDeliveryState,
				ShowFooter = true,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectedItemTextColor = Color.FromHex(Settings.colorPrimary),
				UnSelectedItemTextColor = Color.FromHex(Settings.colorText),
				ColumnHeaderTextColor = Color.FromHex(Settings.colorPrimary),
				DisplayMemberPath = "Description"
			};

			deliveryStatusPicker.SelectionChanged += DeliveryStatusPicker_SelectionChanged;
		}

		private void SearchBar_TextChanged(System.Object sender, TextChangedEventArgs e)
		{
			// This local shadows the searchBar field; it is the only bar wired to this handler.
			SearchBar searchBar = sender as SearchBar;
			if (searchBar == null) return;

			// Skips fetching while the text has one to three characters. Example: typing "Meier"
			// sends nothing for "M", "Me" or "Mei", then one request for "Meie" and one for
			// "Meier"; clearing the field fetches again with no search.
			if (!string.IsNullOrEmpty(e.NewTextValue) && searchBar.Text.Length > 0 && searchBar.Text.Length < 4)
				return;

			FetchData(searchBar.Text, selectedFilters);
		}
		
		/// <summary>
		/// Pushes the details page titled with the localised word for order and the order number;
		/// with a null order it only clears the selection.
		/// </summary>
		private void ShowOrder(Order order)
		{
			if (order != null)
			{
				Navigation.PushAsync(new OrderDetailsPage(L10nExtension.L10n("Bestellung") + 
				                                          " " + order.Number, _shop, order));
			}
			// Clearing the selection leaves no row marked when the user comes back from the
			// details page.
			_ordersList.SelectedItems.Clear();
		}

		/// <summary>
		/// Builds a new popup each time the filter button is pressed. filters is the shared
		/// selectedFilters, so the buttons show and the pickers change the very object that
		/// FetchData sends; the accept and decline commands use the field directly.
		/// </summary>
		private void OpenFiltersDialog(SelectedFilters filters)
		{
			var popup = new SfPopupLayout();

			DataTemplate content = new DataTemplate(() =>
			{
				var layout = new Grid()
				{
					Padding = 10,
					BackgroundColor = Color.FromHex(Settings.colorBackground)
				};
				// Labels take one third of the width, the picker buttons two thirds.
				layout.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});
				layout.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(2, GridUnitType.Star)});

				var dispatchLabel = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Text = L10nExtension.L10n("Versandart:"),
					TextColor = Color.FromHex(Settings.colorText)
				};
				var statusLabel = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Text = L10nExtension.L10n("Bestellstatus:"),
					TextColor = Color.FromHex(Settings.colorText)
				};
				var paymentLabel = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Text = L10nExtension.L10n("Zahlungsart:"),
					TextColor = Color.FromHex(Settings.colorText)
				};
				var paymentStatusLabel = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Text = L10nExtension.L10n("Zahlungsstatus:"),
					TextColor = Color.FromHex(Settings.colorText)
				};
				var deliveryStatusLabel = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Text = L10nExtension.L10n("Versandstatus:"),
					TextColor = Color.FromHex(Settings.colorText)
				};
				var dispatchButton = new Button
				{
					VerticalOptions = LayoutOptions.Center,
					BorderColor = Color.FromHex(Settings.colorPrimary),
					BackgroundColor = Color.FromHex(Settings.colorBackground),
					TextColor = Color.FromHex(Settings.colorText),
					BorderWidth = 1,
					Command = new Command(OpenDispatchPicker)
				};
				// Each button's text follows the Description of the chosen State through a binding
				// on filters; the other buttons below do the same for their own filter.
				dispatchButton.SetBinding(Button.TextProperty, "Dispatch.Description");
				dispatchButton.BindingContext = filters;
				var orderStatusButton = new Button
				{
					VerticalOptions = LayoutOptions.Center,
					BorderColor = Color.FromHex(Settings.colorPrimary),
					BackgroundColor = Color.FromHex(Settings.colorBackground),
					TextColor = Color.FromHex(Settings.colorText),
					BorderWidth = 1,
					Command = new Command(async () => { OpenOrderStatusPicker(); })
				};
				orderStatusButton.SetBinding(Button.TextProperty, "OrderStatus.Description");
				orderStatusButton.BindingContext = filters;
				var paymentMeanButton = new Button
				{
					VerticalOptions = LayoutOptions.Center,
					BorderColor = Color.FromHex(Settings.colorPrimary),
					BackgroundColor = Color.FromHex(Settings.colorBackground),
					TextColor = Color.FromHex(Settings.colorText),
					BorderWidth = 1,
					Command = new Command(async () => { OpenPaymentPicker(); })
				};
				paymentMeanButton.SetBinding(Button.TextProperty, "PaymentMean.Description");
				paymentMeanButton.BindingContext = filters;
				var paymentStatusButton = new Button
				{
					VerticalOptions = LayoutOptions.Center,
					BorderColor = Color.FromHex(Settings.colorPrimary),
					BackgroundColor = Color.FromHex(Settings.colorBackground),
					TextColor = Color.FromHex(Settings.colorText),
					BorderWidth = 1,
					Command = new Command(async () => { OpenPaymentStatusPicker(); })
				};
				paymentStatusButton.SetBinding(Button.TextProperty, "PaymentStatus.Description");
				paymentStatusButton.BindingContext = filters;
				var deliveryStatusButton = new Button
				{
					VerticalOptions = LayoutOptions.Center,
					BorderColor = Color.FromHex(Settings.colorPrimary),
					BackgroundColor = Color.FromHex(Settings.colorBackground),
					TextColor = Color.FromHex(Settings.colorText),
					BorderWidth = 1,
					Command = new Command(async () => { OpenDeliveryStatusPicker(); })
				};
				deliveryStatusButton.SetBinding(Button.TextProperty, "DeliveryStatus.Description");
				deliveryStatusButton.BindingContext = filters;

				// Rows are order status, dispatch, payment mean, payment status, and in row 4
				// delivery status for Shopware 6 only.
				layout.Children.Add(statusLabel, 0, 0);
				layout.Children.Add(orderStatusButton, 1, 0);
				layout.Children.Add(dispatchLabel, 0, 1);
				layout.Children.Add(dispatchButton, 1, 1);
				layout.Children.Add(paymentLabel, 0, 2);
				layout.Children.Add(paymentMeanButton, 1, 2);
				layout.Children.Add(paymentStatusLabel, 0, 3);
				layout.Children.Add(paymentStatusButton, 1, 3);
				if (Api.IsShopware6)
				{
					layout.Children.Add(deliveryStatusLabel, 0, 4);
					layout.Children.Add(deliveryStatusButton, 1, 4);
				}
					
				return layout;
			});

			// Keeps the popup up on taps outside it, so it closes only through its footer buttons
			// while the user works through the picker dialogs.
			popup.StaysOpen = true;
			popup.PopupView.AutoSizeMode = AutoSizeMode.Height;
			popup.PopupView.HeaderTitle = L10nExtension.L10n("Filter");
			popup.PopupView.ShowFooter = true;
			popup.PopupView.ContentTemplate = content;
			popup.PopupView.AppearanceMode = AppearanceMode.TwoButton;
			popup.PopupView.ShowCloseButton = false;
			popup.PopupView.AcceptButtonText = L10nExtension.L10n("Filtern");
			popup.PopupView.PopupStyle.AcceptButtonBackgroundColor = Color.FromHex(Settings.colorBackground);
			popup.PopupView.PopupStyle.AcceptButtonTextColor = Color.FromHex(Settings.colorText);
			popup.PopupView.DeclineButtonText = L10nExtension.L10n("Aufheben");
			// Accept sets the icon from IsSelected and reloads with the text still in the search
			// bar.
			popup.PopupView.AcceptCommand = new Command(() =>
			{
				var isSelected = selectedFilters.IsSelected;
				filterButton.ImageSource = isSelected ? "icon_filter_on" : "icon_filter_off";
				FetchData(searchBar.Text, selectedFilters);
			});
			// Decline resets every filter and the icon, then reloads; the search text is kept.
			popup.PopupView.DeclineCommand = new Command(() =>
			{
				filterButton.ImageSource = "icon_filter_off";
				selectedFilters.Clear();
				FetchData(searchBar.Text, selectedFilters);
			});
			popup.Show();
		}

		/// <summary>
		/// Fills the picker from dispatchStates and opens it, building a new collection on every
		/// call. It runs only from the popup, which the filter button can open only after
		/// GetShopStates has finished.
		/// </summary>
		private async void OpenDispatchPicker()
		{
			var pickerStates = new ObservableCollection<State>();
			// A new State is the "- alle -" entry, placed first so the user can choose "no
			// restriction". Its Id makes SelectedFilters and the Api treat that filter as not set.
			pickerStates.Add(new State());
			foreach (State state in dispatchStates.Data)
				pickerStates.Add(state);

			dispatchPicker.ItemsSource = pickerStates;
			dispatchPicker.IsOpen = true;
		}

		/// <summary>
		/// Stores the choice at once; picking the first, blank entry stores that empty State.
		/// </summary>
		private void DispatchPicker_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
		{
			var selected = (State) (sender as Syncfusion.SfPicker.XForms.SfPicker).SelectedItem;
			selectedFilters.Dispatch = selected;
		}

		/// <summary>
		/// Only closes the dialog; the SelectionChanged handler has already stored the choice.
		/// </summary>
		private void DispatchPicker_OkButtonClicked()
		{
			dispatchPicker.IsOpen = false;
		}

		/// <summary>
		/// Same pattern as OpenDispatchPicker, fed from orderStates with the blank entry first.
		/// </summary>
		private async void OpenOrderStatusPicker()
		{
			var pickerStates = new ObservableCollection<State>();
			pickerStates.Add(new State());
			foreach (State state in orderStates.Data)
				pickerStates.Add(state);

			orderStatusPicker.ItemsSource = pickerStates;
			orderStatusPicker.IsOpen = true;
		}

		private void OrderStatusPicker_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
		{
			var selected = (State) (sender as Syncfusion.SfPicker.XForms.SfPicker).SelectedItem;
			selectedFilters.OrderStatus = selected;
		}
		
		private void OrderStatusPicker_OkButtonClicked()
		{
			orderStatusPicker.IsOpen = false;
		}
		
		/// <summary>
		/// Fed from paymentMeans, the payment methods; the payment status picker below uses
		/// paymentStates instead.
		/// </summary>
		private async void OpenPaymentPicker()
		{
			var pickerStates = new ObservableCollection<State>();
			pickerStates.Add(new State());
			foreach (State state in paymentMeans.Data)
				pickerStates.Add(state);

			paymentPicker.ItemsSource = pickerStates;
			paymentPicker.IsOpen = true;
		}

		private void PaymentPicker_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
		{
			var selected = (State) (sender as Syncfusion.SfPicker.XForms.SfPicker).SelectedItem;
			selectedFilters.PaymentMean = selected;
		}
		
		private void PaymentPicker_OkButtonClicked()
		{
			paymentPicker.IsOpen = false;
		}
		
		private async void OpenPaymentStatusPicker()
		{
			var pickerStates = new ObservableCollection<State>();
			pickerStates.Add(new State());
			foreach (State state in paymentStates.Data)
				pickerStates.Add(state);

			paymentStatusPicker.ItemsSource = pickerStates;
			paymentStatusPicker.IsOpen = true;
		}

		private void PaymentStatusPicker_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
		{
			var selected = (State) (sender as Syncfusion.SfPicker.XForms.SfPicker).SelectedItem;
			selectedFilters.PaymentStatus = selected;
		}
		
		private void PaymentStatusPicker_OkButtonClicked()
		{
			paymentStatusPicker.IsOpen = false;
		}
		
		/// <summary>
		/// Reachable only on Shopware 6 shops, the only ones where deliveryStates is loaded and the
		/// delivery row is shown.
		/// </summary>
		private async void OpenDeliveryStatusPicker()
		{
			var pickerStates = new ObservableCollection<State>();
			pickerStates.Add(new State());
			foreach (State state in deliveryStates.Data)
				pickerStates.Add(state);

			deliveryStatusPicker.ItemsSource = pickerStates;
			deliveryStatusPicker.IsOpen = true;
		}

		/// <summary>
		/// Stores the chosen delivery state; FetchData sends it with the other filters after the
		/// popup's accept button.
		/// </summary>
		private void DeliveryStatusPicker_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
		{
			var selected = (State) (sender as Syncfusion.SfPicker.XForms.SfPicker).SelectedItem;
			selectedFilters.DeliveryStatus = selected;
		}
		
		private void DeliveryStatusPicker_OkButtonClicked()
		{
			deliveryStatusPicker.IsOpen = false;
		}

	}
}
