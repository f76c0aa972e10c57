/*
 * Shows one shop order in detail and lets the user change its payment, order and delivery status.
 * The constructor builds the view in InitScreen and then calls FetchData, which loads the full
 * order from Api and sets it as the page's BindingContext so every bound label and button fills
 * from it. InitScreen runs synchronously only up to its first await, so the article list exists
 * before FetchData's result arrives, while the page Content is assigned only after the three state
 * lists have loaded. Each picker's OK handler sends the chosen state id to Api and then either
 * pops to the navigation root or reloads the order through FetchData. Taps, pickers and status
 * calls all read the shared _fullOrder field, so they act on whichever order was fetched last.
 */
using Acr.UserDialogs;
using Plugin.Toasts;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPicker.XForms;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ShopManager
{
	/// <summary>
	/// Keeps all of its state in the fields below, which InitScreen creates and FetchData
	/// refreshes.
	/// </summary>
	public class OrderDetailsPage : BaseContentPage
	{
		/// <summary>
		/// Supplies the shop id for the fetch and the demo flag that blocks status changes, and is
		/// passed on to the shop name view and the customer page.
		/// </summary>
		private ShopConfig _shop;
		/// <summary>
		/// Raw response of the last getOrder call; only its first Data entry is used.
		/// </summary>
		private OrderData _orderData;
		/// <summary>
		/// Wraps the fetched order's Details; its DisplayItems become the article list's source.
		/// </summary>
		private Syncfusion.DataSource.DataSource _dataSource;
		/// <summary>
		/// Order passed in by the caller; only its Number is read, to request the full order.
		/// </summary>
		private Order _order;
		/// <summary>
		/// Holds an empty Order until a fetch returns at least one entry, then the first entry of
		/// each such fetch; it is the BindingContext and the source of the customer number, current
		/// statuses and order number that the handlers use.
		/// </summary>
		private Order _fullOrder;
		private Label _customerName;
		private Label _shipping;
		private Label _orderDate;
		private Label _customerComment;
		private Label _totalLabel;
		private Label _total;
		private Label _lblPayment;
		private Label _lblOrderStatus;
		private Label _lblDeliveryStatus;
		private Label _paymentMean;
		private Label _dispatchName;
		private Label _partnerId;
		private Button _email;
		private Button _phone;
		private Button _orderStatus;
		private Button _paymentStatus;
		private Button _deliveryStatus;
		private SfListView _articlesList;
		/// <summary>
		/// Dialog pickers whose items come from Api.getStates in InitScreen; they open only through
		/// the status buttons' show methods.
		/// </summary>
		private SfPicker _paymentPicker;
		private SfPicker _orderPicker;
		private SfPicker _deliveryStatusPicker;
		/// <summary>
		/// Vertical stack whose first row is payment; the rows after it depend on Api.IsShopware6.
		/// </summary>
		private StackLayout _OrderStatusStack;

		/// <summary>
		/// InitScreen is called before FetchData because FetchData writes to _articlesList, which
		/// InitScreen creates before its first await hands control back here.
		/// </summary>
		public OrderDetailsPage(string title, ShopConfig shop, Order order)
		{
			_shop = shop;
			_order = order;
			// Gives the handlers an object to read before the first fetch completes.
			_fullOrder = new Order();

			Title = title;

			InitScreen();
			// Not awaited, since FetchData is async void; it runs alongside the state loading
			// still pending in InitScreen.
			FetchData();
		}

		/// <summary>
		/// Loads the order by shop id and order number and rebinds the page to it. When the
		/// response has no entries nothing on the page changes and the previous _fullOrder stays in
		/// use. Called from the constructor, the refresh toolbar item and each picker after a
		/// status change that does not pop to the root.
		/// </summary>
		private async void FetchData()
		{
			UserDialogs.Instance.ShowLoading();

			_orderData = await Api.getOrder(_shop.ShopId, _order.Number);
			if (_orderData.Data.Count > 0)
            {
                _fullOrder = _orderData.Data[0];
                _dataSource = new Syncfusion.DataSource.DataSource
                {
                    Source = _fullOrder.Details
                };
                // The source is cleared before the new DisplayItems are assigned, so a refresh
                // replaces the shown articles with those of the newly fetched order.
                _articlesList.ItemsSource = null;
                _articlesList.ItemsSource = _dataSource.DisplayItems;
                // Every SetBinding path set in InitScreen, such as Customer.Shipping.FullName or
                // OrderAmountFormatted, resolves against this object.
                BindingContext = _fullOrder;
            }

			// Runs whether or not an order was found, so the loading dialog closes in both cases.
			UserDialogs.Instance.HideLoading();
		}

		/// <summary>
		/// Builds every view, sets its binding paths, then loads the payment, order and delivery
		/// state lists one after another. Bound views show nothing until FetchData sets the
		/// BindingContext.
		/// </summary>
		private async void InitScreen()
		{
			// The refresh item simply reruns FetchData; it does not reload the state lists.
			var refreshItem = new ToolbarItem
			{
				IconImageSource = "icon_refresh",
				Command = new Command(() => { FetchData(); })
			};
			ToolbarItems.Add(refreshItem);

			_customerName = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				TextColor = Color.FromHex(Settings.colorAccent),
			};
			_customerName.SetBinding(Label.TextProperty, "Customer.Shipping.FullName");
			_customerName.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					// Reads _fullOrder when tapped, so the customer number comes from the latest
					// fetch rather than from the Order given to the constructor.
					ShowCustomer(_shop, _fullOrder.Customer.Number);
				})
			});

			_shipping = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				TextColor = Color.FromHex(Settings.colorPrimary),
			};
			_shipping.SetBinding(Label.TextProperty, "Customer.Shipping.Address");
			_shipping.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					ShowCustomer(_shop, _fullOrder.Customer.Number);
				})
			});

			_orderDate = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				TextColor = Color.FromHex(Settings.colorGray),
			};
			_orderDate.SetBinding(Label.TextProperty, "OrderDateFormatted");

			_customerComment = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				TextColor = Color.FromHex(Settings.colorText),
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletNoTop : Settings.PaddingPhoneNoTop
			};
			_customerComment.SetBinding(Label.TextProperty, "CustomerComment");

			_totalLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				TextColor = Color.FromHex(Settings.colorAccent),
				Text = "Gesamt:".L10n()
			};

			_total = new Label
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				TextColor = Color.FromHex(Settings.colorAccent),
			};
			_total.SetBinding(Label.TextProperty, "OrderAmountFormatted");

			_email = new Button
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
				BorderColor = Color.FromHex(Settings.colorBackgroundButton),
				BorderWidth = 1,
				TextColor = Color.FromHex(Settings.colorPrimary),
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				FontAttributes = FontAttributes.Bold,
				Text = $"  {"E-Mail".L10n()}  ",
				Command = new Command((obj) =>
				{
					SendMail((string)obj);
				})
			};
			// The bound e-mail address reaches SendMail as the command parameter.
			_email.SetBinding(Button.CommandParameterProperty, "Customer.EMail");

			// Hidden at first; the HasPhone binding below shows it once the fetched order's
			// shipping data reports a phone, and the bound Phone value is passed to CallPhone.
			_phone = new Button
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
				BorderColor = Color.FromHex(Settings.colorBackgroundButton),
				BorderWidth = 1,
				TextColor = Color.FromHex(Settings.colorPrimary),
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				FontAttributes = FontAttributes.Bold,
				Text = $"  {"Phone".L10n()}  ",
				IsVisible = false,
				Command = new Command((obj) =>
				{
					CallPhone((string)obj);
				})
			};

			_phone.SetBinding(Button.CommandParameterProperty, "Customer.Shipping.Phone");
			_phone.SetBinding(Button.IsVisibleProperty, "Customer.Shipping.HasPhone");


			_partnerId = new Label
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				TextColor = Color.FromHex(Settings.colorAccent),
			};
			_partnerId.SetBinding(Label.TextProperty, "PartnerIdFormatted");

			// Rows are SfArticleViewCell items; on a phone the base item size is 60 and on a
			// tablet 100, with DynamicHeight letting rows grow to fit their content.
			_articlesList = new SfListView
			{
				BackgroundColor = Color.FromHex(Settings.colorBackgroundListLight),
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemSize = Device.Idiom == TargetIdiom.Tablet ? 100 : 60,
				AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.DynamicHeight,
				SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single,
				ItemTemplate = new DataTemplate(() =>
				{
					return new SfArticleViewCell();
				})
			};
			// Taps only open an article link and the selection is cleared again right away.
			_articlesList.SelectionChanged += (sender, e) => showArticle(e.AddedItems[0] as Article);
			// The list stays empty until FetchData assigns the order's articles.
			_articlesList.ItemsSource = null;

			// Header block: customer name, address and date on the left, contact buttons and
			// partner id on the right.
			var OrderInfoStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				Children =
				{
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.StartAndExpand,
						VerticalOptions = LayoutOptions.StartAndExpand,
						Children =
						{
							_customerName,
							_shipping,
							_orderDate
						}
					},
					new StackLayout
					{
						Orientation = StackOrientation.Vertical,
						HorizontalOptions = LayoutOptions.EndAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Children =
						{
							new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								HorizontalOptions = LayoutOptions.EndAndExpand,
								VerticalOptions = LayoutOptions.StartAndExpand,
								Children =
								{
									_phone,
									_email,
								}
							},
							new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								HorizontalOptions = LayoutOptions.EndAndExpand,
								VerticalOptions = LayoutOptions.FillAndExpand,
								Children =
								{
									_partnerId,
								},
							}
						}
					}
				},

			};

			_lblPayment = new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				TextColor = Color.FromHex(Settings.colorGray),
				Text = "Zahlung:".L10n()
			};

			_lblOrderStatus = new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				TextColor = Color.FromHex(Settings.colorGray),
				Text = "Bestellstatus:".L10n()
			};

			_lblDeliveryStatus = new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				TextColor = Color.FromHex(Settings.colorGray),
				Text = "Versandstatus:".L10n()
			};

			// This one label is placed in only one row below: the delivery row on Shopware 6,
			// otherwise the order status row.
			_dispatchName = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				TextColor = Color.FromHex(Settings.colorAccent),
			};
			_dispatchName.SetBinding(Label.TextProperty, "Dispatch.Name");

			_paymentMean = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				TextColor = Color.FromHex(Settings.colorPrimary),
			};
			// Shopware 6 orders show the payment method's Name, other shops its Description.
			if (Api.IsShopware6)
			{
				_paymentMean.SetBinding(Label.TextProperty, "Payment.Name");
			}
			else
			{
				_paymentMean.SetBinding(Label.TextProperty, "Payment.Description");
			}

			// Shows the current payment status text; pressing it goes through showPaymentPicker,
			// which refuses demo shops.
			_paymentStatus = new Button
			{
				HorizontalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
				BorderWidth = 1,
				CornerRadius = 0,
				HeightRequest = 25,
				BorderColor = Color.FromHex(Settings.colorPrimary),
				TextColor = Color.FromHex(Settings.colorPrimary),
				Command = new Command(() => { showPaymentPicker(); })
			};
			_paymentStatus.SetBinding(Button.TextProperty, "PaymentStatus.Description");

			_orderStatus = new Button
			{
				HorizontalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
				HeightRequest = 25,
				BorderWidth = 1,
				CornerRadius = 0,
				BorderColor = Color.FromHex(Settings.colorAccent),
				TextColor = Color.FromHex(Settings.colorAccent),
				Command = new Command(() => { showOrderPicker(); })
			};
			_orderStatus.SetBinding(Button.TextProperty, "OrderStatus.Description");

			_deliveryStatus = new Button
			{
				HorizontalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall,
				HeightRequest = 25,
				BorderWidth = 1,
				CornerRadius = 0,
				BorderColor = Color.FromHex(Settings.colorAccent),
				TextColor = Color.FromHex(Settings.colorAccent),
				Command = new Command(() => { showDeliveryStatusPicker(); })
			};
			_deliveryStatus.SetBinding(Button.TextProperty, "DeliveryStatus.Description");

			_OrderStatusStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				Children = {
					new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Spacing = Device.Idiom == TargetIdiom.Tablet ? Settings.SpacingTablet : Settings.SpacingPhone,
							Children = {
								_lblPayment,
								_paymentMean,
								_paymentStatus
							}
						}
				}
			};

			// On Shopware 6 two rows follow payment, delivery status with the dispatch name and
			// then order status; otherwise a single order status row also carries the dispatch
			// name.
			if (Api.IsShopware6)
			{
				_OrderStatusStack.Children.Add(
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Spacing = Device.Idiom == TargetIdiom.Tablet ? Settings.SpacingTablet : Settings.SpacingPhone,
						Children = {
								_lblDeliveryStatus,
								_dispatchName,
								_deliveryStatus
							}
					}
				);
				_OrderStatusStack.Children.Add(
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Spacing = Device.Idiom == TargetIdiom.Tablet ? Settings.SpacingTablet : Settings.SpacingPhone,
						Children = {
								_lblOrderStatus,
								_orderStatus
							}
					}
				);
			}
			else
            {
				_OrderStatusStack.Children.Add(
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Spacing = Device.Idiom == TargetIdiom.Tablet ? Settings.SpacingTablet : Settings.SpacingPhone,
						Children = {
								_lblOrderStatus,
								_dispatchName,
								_orderStatus
							}
					}
				);
			}

			// Bottom bar pairing the total caption with the bound, formatted order amount.
			var TotalsStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.End,
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				Children = {
					_totalLabel,
					_total
				}
			};

			_paymentPicker = new SfPicker
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
				HeaderText = "Zahlstatus".L10n(),
				ShowFooter = true,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectionBackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectedItemTextColor = Color.FromHex(Settings.colorPrimary),
				UnSelectedItemTextColor = Color.FromHex(Settings.colorText),
				HeaderBackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
				HeaderTextColor = Color.FromHex(Settings.colorTextInverse),
				OKButtonBackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
				OKButtonTextColor = Color.FromHex(Settings.colorTextInverse),
				CancelButtonBackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
				CancelButtonTextColor = Color.FromHex(Settings.colorTextInverse),
			};


			// This is InitScreen's first await: control returns to the constructor here, so
			// FetchData starts before any state list has arrived.
			var paymentStates = await Api.getStates("payment");
			ObservableCollection<string> statesPayment = new ObservableCollection<string>();
			foreach (var state in paymentStates.Data)
			{
				// Each entry shows Description, or Name when Description is empty; a state with
				// Description "" and Name "open" is listed as "open". The OK handler applies the
				// same rule to map the chosen text back to an id.
				statesPayment.Add(state.Description != "" ? state.Description : state.Name);
			}
			_paymentPicker.ItemsSource = statesPayment;
			// Runs when the dialog's OK button is pressed and turns the selected text back into a
			// payment state id before sending it.
			_paymentPicker.OkButtonClicked += async (object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs args) =>
			{
				string selected = (string)_paymentPicker.SelectedItem;
				// "-999" marks that no state matched; the loop stops at the first match, so two
				// states with the same shown text resolve to the earlier one.
				string stateId = "-999";
				foreach (var state in paymentStates.Data)
				{
					if ((state.Description != "" ? state.Description : state.Name) == selected)
					{
						stateId = state.Id;
						break;
					}
				}
				// With no match no request is sent and the dialog stays open.
				if (stateId != "-999")
				{
					var result = await Api.setPaymentState(_fullOrder.Number, stateId);
					// An error text is shown as a warning toast, but the steps below still run, so
					// the page navigates or reloads even after a reported error.
					if (result.Error != "")
					{
						this.ShowToast(ToastNotificationType.Warning, "Achtung".L10n(), result.Error, TimeSpan.FromSeconds(5));
					}
					// A state id of "4" pops the navigation stack to the root; every other id
					// reloads this order and closes the dialog.
					if (stateId == "4")
					{
						await Navigation.PopToRootAsync();
					}
					else
					{
						// FetchData is not awaited, so the dialog closes while the reload is still
						// in progress.
						FetchData();
						_paymentPicker.IsOpen = false;
					}
				}
			};

			_orderPicker = new SfPicker
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
				HeaderText = "Bestellstatus".L10n(),
				ShowFooter = true,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectionBackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectedItemTextColor = Color.FromHex(Settings.colorPrimary),
				UnSelectedItemTextColor = Color.FromHex(Settings.colorText),
				HeaderBackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
				HeaderTextColor = Color.FromHex(Settings.colorTextInverse),
				OKButtonBackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
				OKButtonTextColor = Color.FromHex(Settings.colorTextInverse),
				CancelButtonBackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
				CancelButtonTextColor = Color.FromHex(Settings.colorTextInverse),
			};
			// The "state" list supplies the order status choices, built with the same
			// Description-or-Name rule as payment.
			var orderStates = await Api.getStates("state");
			ObservableCollection<string> statesOrder = new ObservableCollection<string>();
			foreach (var state in orderStates.Data)
			{
				statesOrder.Add(state.Description != "" ? state.Description : state.Name);
			}
			_orderPicker.ItemsSource = statesOrder;
			// Same matching, error and navigation steps as the payment handler, but the id is sent
			// through setOrderState.
			_orderPicker.OkButtonClicked += async (object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs args) =>
			{
				string selected = (string)_orderPicker.SelectedItem;
				string stateId = "-999";
				foreach (var state in orderStates.Data)
				{
					if ((state.Description != "" ? state.Description : state.Name) == selected)
					{
						stateId = state.Id;
						break;
					}
				}
				if (stateId != "-999")
				{
					var result = await Api.setOrderState(_fullOrder.Number, stateId);
					if (result.Error != "")
					{
						this.ShowToast(ToastNotificationType.Warning, "Achtung".L10n(), result.Error, TimeSpan.FromSeconds(5));
					}
					if (stateId == "4")
					{
						await Navigation.PopToRootAsync();
					}
					else
					{
						FetchData();
						_orderPicker.IsOpen = false;
					}
				}
			};

			_deliveryStatusPicker = new SfPicker
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
				HeaderText = "Versandstatus".L10n(),
				ShowFooter = true,
				BackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectionBackgroundColor = Color.FromHex(Settings.colorBackground),
				SelectedItemTextColor = Color.FromHex(Settings.colorPrimary),
				UnSelectedItemTextColor = Color.FromHex(Settings.colorText),
				HeaderBackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
				HeaderTextColor = Color.FromHex(Settings.colorTextInverse),
				OKButtonBackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
				OKButtonTextColor = Color.FromHex(Settings.colorTextInverse),
				CancelButtonBackgroundColor = Color.FromHex(Settings.colorBackgroundHighlight),
				CancelButtonTextColor = Color.FromHex(Settings.colorTextInverse),
			};
			// The delivery list is loaded for every shop, even though its picker is added to the
			// page only on Shopware 6.
			var deliveryStates = await Api.getStates("delivery");
			ObservableCollection<string> statesDelivery = new ObservableCollection<string>();
			foreach (var state in deliveryStates.Data)
			{
				statesDelivery.Add(state.Description != "" ? state.Description : state.Name);
			}
			_deliveryStatusPicker.ItemsSource = statesDelivery;
			// Same steps as the other two handlers, sending the id through setDeliveryState.
			_deliveryStatusPicker.OkButtonClicked += async (object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs args) =>
			{
				string selected = (string)_deliveryStatusPicker.SelectedItem;
				string stateId = "-999";
				foreach (var state in deliveryStates.Data)
				{
					if ((state.Description != "" ? state.Description : state.Name) == selected)
					{
						stateId = state.Id;
						break;
					}
				}
				if (stateId != "-999")
				{
					var result = await Api.setDeliveryState(_fullOrder.Number, stateId);
					if (result.Error != "")
					{
						this.ShowToast(ToastNotificationType.Warning, "Achtung".L10n(), result.Error, TimeSpan.FromSeconds(5));
					}
					if (stateId == "4")
					{
						await Navigation.PopToRootAsync();
					}
					else
					{
						FetchData();
						_deliveryStatusPicker.IsOpen = false;
					}
				}
			};


			// Top-to-bottom page order: shop name, order header, comment, articles, total,
			// statuses; the dialog pickers are children here so they can be opened.
			var content = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Children =
				{
					Extensions.ShopNameView(this, _shop),
					OrderInfoStack,
					_customerComment,
					_articlesList,
					TotalsStack,
                    _OrderStatusStack,
					_orderPicker,
					_paymentPicker,
				}
			};
			// The delivery picker is added only on Shopware 6, matching the only layout that
			// contains the delivery status button.
			if (Api.IsShopware6)
                content.Children.Add(_deliveryStatusPicker);

			Content = content;
		}

		/// <summary>
		/// Opens a mail draft to the given address with empty subject and body. When composing is
		/// not supported a toast is shown; any other exception is ignored.
		/// </summary>
		private async void SendMail(string recipient)
		{
			try
			{
				EmailMessage message = new EmailMessage
				{
					Subject = "",
					Body = "",
					To = new System.Collections.Generic.List<string>() { recipient }
				};
				await Email.ComposeAsync(message);
			}
			catch (FeatureNotSupportedException)
			{
				this.ShowToast("msg.no_phone_calls".L10n());
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Dials the given number after stripping everything but digits and a leading "+"; a null
		/// number does nothing.
		/// </summary>
		private void CallPhone(string phoneNumber)
		{
			if (phoneNumber == null)
			{
				return;
			}
			// Every character that is not a digit is removed, except a leading "+". For example,
			// "+49 (0)30-123" becomes "+49030123".
			var sanitizedPhoneNumber = new String(phoneNumber.TrimStart().Where((c, i) => Char.IsDigit(c) || (c == '+' && i == 0)).ToArray());
			// TrimStart runs before the index test, so "  +1 2" keeps its plus and becomes "+12",
			// while a "+" anywhere else is dropped; an input with no digits leaves an empty
			// string.
			try
			{
				PhoneDialer.Open(sanitizedPhoneNumber);
			}
			catch (ArgumentNullException)
			{
				//Number was null or white space
			}
			catch (FeatureNotSupportedException)
			{
				this.ShowToast("msg.no_phone_calls".L10n());
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Opens the customer page titled with the localized caption plus " #" and the number; the
		/// push is not awaited.
		/// </summary>
		private void ShowCustomer(ShopConfig shop, string number)
		{
			Navigation.PushAsync(new CustomerDetailsPage("Kunde".L10n() + " #" + number, shop, number));
		}

		/// <summary>
		/// Demo shops get a toast and no dialog; otherwise the current payment status is
		/// preselected before the dialog opens.
		/// </summary>
		private void showPaymentPicker()
		{
			if (_shop.IsDemo)
			{
				this.ShowToast("msg.not_in_demo".L10n());
				return;
			}
			_paymentPicker.SelectedItem = _fullOrder.PaymentStatus.Description;
			_paymentPicker.IsOpen = true;
		}

		/// <summary>
		/// Same demo check and preselection as the payment picker, using the current order status.
		/// </summary>
		private void showOrderPicker()
		{
			if (_shop.IsDemo)
			{
				this.ShowToast("msg.not_in_demo".L10n());
				return;
			}
			_orderPicker.SelectedItem = _fullOrder.OrderStatus.Description;
			_orderPicker.IsOpen = true;
		}

		/// <summary>
		/// Same demo check and preselection, using the current delivery status; its picker is only
		/// on the page on Shopware 6.
		/// </summary>
		private void showDeliveryStatusPicker()
		{
			if (_shop.IsDemo)
			{
				this.ShowToast("msg.not_in_demo".L10n());
				return;
			}
			_deliveryStatusPicker.SelectedItem = _fullOrder.DeliveryStatus.Description;
			_deliveryStatusPicker.IsOpen = true;
		}

		/// <summary>
		/// Opens the article's Url through the platform launcher only when the article and its Url
		/// are present and not empty; the launch is not awaited.
		/// </summary>
		private void showArticle(Article article)
		{
			if (article != null)
			{
				if (article.Url != null && article.Url != "") {
					Launcher.OpenAsync(new Uri(article.Url));
				}
			}
			// Runs on every call, including a null article or a missing Url, so no row stays
			// selected.
			_articlesList.SelectedItems.Clear();
		}

	}
}
