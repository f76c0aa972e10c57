/*
 * Shows one overview page with four pie charts: turnover, orders, new customers and visitors, each
 * with one slice per shop and a total below it. The constructor builds the controls once; from
 * then on RefreshStatistics is the only method that fills them. It runs when the page appears,
 * when a "refresh" message arrives, when the toolbar button is tapped and when a range button is
 * pressed. Every run reads the current value of the shared _range field. RefreshStatistics queries
 * each shop in turn, adds up the figures and writes them into the chart series and total labels.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfRotator.XForms;
using Acr.UserDialogs;

namespace ShopManager
{
	/// <summary>
	/// Four charts sit in a rotator, with a row of range buttons below it. Each chart's series and
	/// total label are held in fields, so RefreshStatistics can update them without searching the
	/// visual tree.
	/// </summary>
	public class OverviewPage : BaseContentPage
	{
		// Member
		string _range;
		/// <summary>
		/// Holds one rotator item per chart, in the order the charts are created.
		/// </summary>
		List<SfRotatorItem> _rotatorItems = new List<SfRotatorItem>();
		/// <summary>
		/// Reassigned on every refresh. The query is not materialised, so it runs when the foreach
		/// loop walks it.
		/// </summary>
		IEnumerable<ShopConfig> Shops;

		SfRotator _rotator;
		ToolbarItem _btnRefresh;

		/// <summary>
		/// Assigned through out parameters in CreateControls. They hold the totals, or a notice
		/// when shops use different currencies.
		/// </summary>
		Label _lblSum1;
		Label _lblSum2;
		Label _lblSum3;
		Label _lblSum4;

		StackLayout _chart1;
		StackLayout _chart2;
		StackLayout _chart3;
		StackLayout _chart4;

		/// <summary>
		/// Each refresh assigns these series new lists instead of changing the old ones.
		/// </summary>
		PieSeries _series1;
		PieSeries _series2;
		PieSeries _series3;
		PieSeries _series4;

		/// <summary>
		/// These defaults equal the phone values. InitScreen sets them again before any control
		/// reads them.
		/// </summary>
		int fontSize1 = 18;
		int fontSize2 = 16;
		int fontSize3 = 12;
		int fontSize4 = 9;
		int fontSize5 = 11;
		int spacing = 3;
		int padding = 3;

		// Constructor
		public OverviewPage()
		{
            // Starts on "today", which matches the button that CreateControls marks as pressed.
            _range = "today";

            Title = L10nExtension.L10n("Gesamtübersicht", "");

            InitScreen();
		}

		// Appearing
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Reloads every time the page appears, so data changed elsewhere is shown on return.
			RefreshStatistics(_range);

			// Subscribe
			SubscribeMessages();
		}

		// Disappearing
		protected override void OnDisappearing()
		{
			// Unsubscribe
			UnsubscribeMessages();

			base.OnDisappearing();
		}

        /// <summary>
        /// This can run on every layout pass, for example after a rotation. Each time, the rotator
        /// goes back to the first chart.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Select first item
            _rotator.SelectedIndex = 0;
        }

		// Subscribe messages
		void SubscribeMessages()
		{
			// The handler ignores the message payload and reloads the current range.
			// OnDisappearing unsubscribes, so refreshes happen only while the page is shown.
			MessagingCenter.Subscribe<MsgShop>(this, "refresh", (shopconfig) =>
			{
				RefreshStatistics(_range);
			});
		}

		// Unsubscribe messages
		void UnsubscribeMessages()
		{
			MessagingCenter.Unsubscribe<MsgShop>(this, "refresh");
		}

		// Init screen
		void InitScreen()
		{
			// Set fontsize and spacing
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				// Tablets get larger fonts and wider spacing than phones.
				fontSize1 = 30;
				fontSize2 = 26;
				fontSize3 = 22;
				fontSize4 = 16;
				fontSize5 = 18;
				spacing = 10;
				padding = 10;
			}
			else
			{
				fontSize1 = 18;
				fontSize2 = 16;
				fontSize3 = 12;
				fontSize4 = 9;
				fontSize5 = 11;
				spacing = 3;
				padding = 3;
			}

			// Refresh button
			_btnRefresh = new ToolbarItem
			{
				IconImageSource = "icon_refresh",
				Command = new Command(() => RefreshStatistics(_range)),
			};
			// The toolbar button reloads the current range and leaves _range unchanged.
			ToolbarItems.Add(_btnRefresh);

			// CreateControls reads the font sizes and spacing, so it must run after they are set
			// above.
			Content = CreateControls();
		}

		// Refresh
		async void RefreshStatistics(string range)
		{
			// Empty lists
			List<PieData> data1 = new List<PieData>();
			// There is one list per chart, in the order of the chart titles. Each shop whose
			// request succeeds adds one point to every list, labelled with its shop name.
			List<PieData> data2 = new List<PieData>();
			List<PieData> data3 = new List<PieData>();
			List<PieData> data4 = new List<PieData>();

			// Vars
			long sum1 = 0;
			long sum2 = 0;
			long sum3 = 0;
			long sum4 = 0;
			// These are reset for each shop inside the loop.
			long turnover;
			long orders;
			long newCustomers;
			long visitors;
			// The symbol keeps the value from the last shop that answered successfully. The
			// currency holds the previous shop's currency for the comparison.
			string symbol = "";
			string currency = "";
			bool sameCurrency = true;
			// Counts every filtered shop, including ones later skipped for their ID or
			// credentials, so the currency check covers all of them.
			int n = 0;

			// Filter shops with customer api
			Shops = Api.DB.All<ShopConfig>().Where(shop => shop.Type < 10).OrderBy(shop => shop.Shopname);

			// Loop over all shops
			foreach (ShopConfig shop in Shops)
			{
				// Check all with same currency
				if (n > 0 && shop.Currency != currency)
				{
					// Once false, the flag stays false. For example, shops in EUR, EUR and USD set
					// it on the third shop, and the turnover total is then replaced by a notice.
					sameCurrency = false;
				}
				n++;
				currency = shop.Currency;

				// Loading
				UserDialogs.Instance.ShowLoading(shop.Shoptitle);

				// Check
				if (shop.ShopId != "0" && shop.ShopId != "")
				{
					// Set API credentials
					if (Api.SetCredentials(shop.Shophost, shop.ApiKey) == true)
					{
						// Reset values
						turnover = 0;
						orders = 0;
						newCustomers = 0;
						visitors = 0;

						// Request shop statistic
						ShopStats res = await Api.getShopStatistics(shop.ShopId, range != "today" && range != "yesterday" ? range : "day");

						// Add data
						if (res.Success == 1)
						{
							// A missing symbol becomes an empty string, so the total ends with a
							// trailing space.
							symbol = shop.CurrencySymbol != null ? shop.CurrencySymbol : "";

							// "today" and "yesterday" are both requested as "day". The code then
							// reads Data[0] for today and Data[1] for yesterday.
							if (range == "today")
							{
								turnover = Convert.ToInt64(Math.Round(res.Statistics.Data[0].Turnover, 0));
								orders = res.Statistics.Data[0].Orders;
								newCustomers = res.Statistics.Data[0].NewCustomers;
								visitors = res.Statistics.Data[0].Visitors;
							}
							else if (range == "yesterday")
							{
								turnover = Convert.ToInt64(Math.Round(res.Statistics.Data[1].Turnover, 0));
								orders = res.Statistics.Data[1].Orders;
								newCustomers = res.Statistics.Data[1].NewCustomers;
								visitors = res.Statistics.Data[1].Visitors;
							}
							else
							{
								// The other ranges add up every returned entry. Turnover is
								// rounded per entry before adding, using Math.Round's default
								// round-half-to-even. For example, 10.4 + 10.4 gives 10 + 10 = 20,
								// not 21, and 2.5 counts as 2.
								foreach (TurnoverData item in res.Statistics.Data)
								{
									turnover += Convert.ToInt64(Math.Round(item.Turnover, 0));
									orders += item.Orders;
									newCustomers += item.NewCustomers;
									visitors += item.Visitors;
								}
							}

							// A shop that was skipped or failed adds no slice and nothing to the
							// totals.
							data1.Add(new PieData { Label = shop.Shopname, Value = turnover, Tooltip = shop.Shopname });
							data2.Add(new PieData { Label = shop.Shopname, Value = orders, Tooltip = shop.Shopname });
							data3.Add(new PieData { Label = shop.Shopname, Value = newCustomers, Tooltip = shop.Shopname });
							data4.Add(new PieData { Label = shop.Shopname, Value = visitors, Tooltip = shop.Shopname });
							sum1 += turnover;
							sum2 += orders;
							sum3 += newCustomers;
							sum4 += visitors;
						}
					}
				}
			}

			// An answer for a range that is no longer selected is dropped; the refresh for the
			// selected one sets the charts.
			if (range != _range)
			{
				// Hides the loading indicator before returning, so it is not left on screen.
				UserDialogs.Instance.HideLoading();
				return;
			}

			// Set values
			_series1.ItemsSource = data1;
			// The assignment order matches the data lists, one per chart, as set up in
			// CreateControls.
			_series2.ItemsSource = data2;
			_series3.ItemsSource = data3;
			_series4.ItemsSource = data4;

			// Set text
			if (sameCurrency)
				_lblSum1.Text = $"{L10nExtension.L10n("Summe", "")}: {sum1.ToString("N0")} {symbol}";
			else
				_lblSum1.Text = "- unterschiedliche Währungen -";

			// "N0" formats with the current culture's group separator and no decimals. For
			// example, 1234567 becomes "1,234,567" under en-US.
			_lblSum2.Text = $"{L10nExtension.L10n("Summe", "")}: {sum2.ToString("N0")}";
			_lblSum3.Text = $"{L10nExtension.L10n("Summe", "")}: {sum3.ToString("N0")}";
			_lblSum4.Text = $"{L10nExtension.L10n("Summe", "")}: {sum4.ToString("N0")}";

			// Hide loading
			UserDialogs.Instance.HideLoading();
		}

		// Create view
		StackLayout CreatePieChart(out PieSeries pieSeries, out Label sumLabel, string chartTitle)
		{
			// Create chart
			SfChart chart = new SfChart
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				MinimumHeightRequest = 10,
				Margin = new Thickness(0, 0, 0, 0),
			};
			chart.Title.Text = chartTitle;
			// The title, legend and data label sizes come from the idiom-dependent fields set in
			// InitScreen.
			chart.Title.FontSize = fontSize1;
			chart.Title.FontAttributes = FontAttributes.Bold;
			chart.Title.TextColor = Color.FromHex(Settings.colorText);
			chart.Legend = new ChartLegend();
			chart.Legend.LabelStyle.FontSize = fontSize4;
			chart.Legend.Orientation = ChartOrientation.Vertical;
			chart.Legend.OverflowMode = ChartLegendOverflowMode.Scroll;

			// Create series
			pieSeries = new PieSeries();
			// Eighteen custom colours are given in groups of three shades.
			pieSeries.ColorModel.Palette = ChartColorPalette.Custom;
			pieSeries.ColorModel.CustomBrushes = new List<Color>
			{
				Color.FromHex("FFE0B2"), Color.FromHex("FFCC80"), Color.FromHex("FFB74D"),									// orange
				Color.FromHex("FFCCBC"), Color.FromHex("FFAB91"), Color.FromHex("FF8A65"),									// deep orange
				Color.FromHex("FFF9C4"), Color.FromHex("FFF59D"), Color.FromHex("FFF176"),									// yellow
				Color.FromHex("BBDEFB"), Color.FromHex("90CAF9"), Color.FromHex("64B5F6"),									// blue
				Color.FromHex("B2EBF2"), Color.FromHex("80DEEA"), Color.FromHex("4DD0E1"),									// cyan
				Color.FromHex("B2DFDB"), Color.FromHex("80CBC4"), Color.FromHex("4DB6AC"),									// teal
			};
			pieSeries.AnimationDuration = 0.5;
			pieSeries.EnableAnimation = true;
			pieSeries.EnableDataPointSelection = false;
			pieSeries.ExplodeOnTouch = true;
            pieSeries.EnableTooltip = false;
            pieSeries.EnableSmartLabels = false;

            // An empty source lets the chart render before the first refresh. The binding paths
            // name the PieData Label and Value properties filled in RefreshStatistics.
            pieSeries.ItemsSource = new List<PieData>();
			pieSeries.XBindingPath = "Label";
			pieSeries.YBindingPath = "Value";
			pieSeries.DataMarkerPosition = CircularSeriesDataMarkerPosition.Inside;
			pieSeries.DataMarker = new ChartDataMarker();
			pieSeries.DataMarker.LabelContent = LabelContent.YValue;
			// Slice labels show the Y value with thousands grouping and no decimals.
			pieSeries.DataMarker.LabelStyle.LabelFormat = "#,##0";
			pieSeries.DataMarker.LabelStyle.FontSize = fontSize3;
			pieSeries.DataMarker.LabelStyle.FontAttributes = FontAttributes.Bold;
			pieSeries.DataMarker.LabelStyle.TextColor = Color.FromHex(Settings.colorTextInverse);
			pieSeries.DataMarker.LabelStyle.Margin = 3;
			// Tooltip is set to true here, after the earlier false; the later value is the one in
			// effect. Each tooltip uses the template below.
			pieSeries.EnableTooltip = true;
			pieSeries.TooltipTemplate = new DataTemplate(() =>
			{
				Label label = new Label
				{
					TextColor = Color.FromHex(Settings.colorTextInverse),
					FontAttributes = FontAttributes.Bold,
					FontSize = fontSize5,
				};
				// Binds to PieData.Tooltip, which RefreshStatistics sets to the shop name.
				label.SetBinding(Label.TextProperty, "Tooltip");
				return label;
			});
			chart.Series.Add(pieSeries);

			//Create sum label
			sumLabel = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				FontSize = fontSize2,
				TextColor = Color.FromHex(Settings.colorPrimary),
				FontAttributes = FontAttributes.Bold,
			};

			// Return stacklayout
			StackLayout stack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Children =
				{
					chart,
                    new Frame
                    {
                        Padding = new Thickness(0, 10, 0, 20),
                        HasShadow = false,
                        BackgroundColor = Color.Transparent,
                        Content = sumLabel,
                    },
				},
			};
			// The chart sits on top and the sum label is padded below it inside a transparent
			// frame.
			return stack;
		}

		// Create controls
		StackLayout CreateControls()
		{
			// Create charts
			_chart1 = CreatePieChart(out _series1, out _lblSum1, L10nExtension.L10n("Umsatz", ""));
			_chart2 = CreatePieChart(out _series2, out _lblSum2, L10nExtension.L10n("Bestellungen", ""));
			_chart3 = CreatePieChart(out _series3, out _lblSum3, L10nExtension.L10n("Neukunden", ""));
			_chart4 = CreatePieChart(out _series4, out _lblSum4, L10nExtension.L10n("Besucher", ""));

			// Main
			StackLayout mainLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = spacing,
				Padding = new Thickness(5, 5, 5, 5),
			};

			// Rotator
			_rotator = new SfRotator
			{
				NavigationStripMode = NavigationStripMode.Dots,
				NavigationStripPosition = NavigationStripPosition.Bottom,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 0, 0, 0),
				MinimumHeightRequest = 10
			};
			mainLayout.Children.Add(_rotator);

			// Items
			_rotatorItems.Add(new SfRotatorItem { ItemContent = new ChartView(_chart1) });
			_rotatorItems.Add(new SfRotatorItem { ItemContent = new ChartView(_chart2) });
			_rotatorItems.Add(new SfRotatorItem { ItemContent = new ChartView(_chart3) });
			_rotatorItems.Add(new SfRotatorItem { ItemContent = new ChartView(_chart4) });
			_rotator.ItemsSource = _rotatorItems;

			// PushButtons
			int height = 50;
			// iPhones get half-height range buttons; all other devices use 50.
			if (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS)
			{
				height = 25;
			}
			PushButtons buttons = new PushButtons(StackOrientation.Horizontal);
			buttons.Add(new PushButton { Index = "year", Text = "5 " + L10nExtension.L10n("Jahre", ""), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12 });
			buttons.Add(new PushButton { Index = "month", Text = "12 " + L10nExtension.L10n("Monate", ""), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12 });
			buttons.Add(new PushButton { Index = "week", Text = "8 " + L10nExtension.L10n("Wochen", ""), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12 });
			buttons.Add(new PushButton { Index = "day", Text = "7 " + L10nExtension.L10n("Tage", ""), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12 });
			buttons.Add(new PushButton { Index = "yesterday", Text = L10nExtension.L10n("Gestern", ""), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12 });
			// Each button's Index is the range string passed to RefreshStatistics. "today" starts
			// pressed.
			buttons.Add(new PushButton { Index = "today", Text = L10nExtension.L10n("Heute", ""), HeightRequest = height, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, FontSize = 12, Pressed = true });
			buttons.Padding = new Thickness(0, 10, 0, 0);
			// Sets _range before refreshing. A refresh still running for an older range then fails
			// the range check and is dropped.
			buttons.SelectedAction += delegate (object obj) {
				if (obj != null)
				{
					PushButton button = (PushButton)obj;
					_range = button.Index;
					RefreshStatistics(_range);
				}
			};
			mainLayout.Children.Add(buttons);

			return mainLayout;
		}
	}
}
