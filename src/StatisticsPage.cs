/*
 * Shows the sales statistics of one shop: today's figures and open orders, four swipeable charts
 * for turnover, orders, new customers and visitors, sums over the chosen range, and buttons to
 * choose years, months, weeks or days. The constructor builds the charts once and lays out the
 * screen. InitScreen rebuilds the layout on every orientation change around those same chart
 * objects, and shows a shop-selection prompt instead when the shop is inactive. RefreshStatistics
 * fetches data through Api for the selected range, adding the suffix "2" in landscape. It computes
 * sums and colors, fills each chart series through RefreshChart and then checks the shop plugin
 * version. Refreshes start on appearing, on a device turn, from the toolbar button, from a range
 * button and from the "refresh" message; the turn and message subscriptions exist only while the
 * page is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ShopManager;
using Plugin.Toasts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfRotator.XForms;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.DeviceOrientation;
using Acr.UserDialogs;
using Realms;

namespace ShopManager
{
    public class StatisticsPage : BaseContentPage
    {
        /// <summary>
        /// Title of the moving-average line. RefreshStatistics sets it for day, week and month
        /// ranges and leaves it empty for years. The trend tooltip template binds to it.
        /// </summary>
        public string GDTitle { get; set; }
        private ToolbarItem _btnRefresh;
        private ToolbarItem _btnActions;
        private ShopConfig _shop;
        /// <summary>
        /// Data behind all bindings and charts. Each refresh sets it to null when it starts, and it
        /// holds the fetched answer afterwards. It stays null when the credentials cannot be set.
        /// </summary>
        private ShopStats _stats;
        private Frame _frameSelectShop;
        private Button _btnSelectShop;
        private Button _btnAddDemoShop;
        private StackLayout _stack;
        private StackLayout _row1;
        private StackLayout _row2;
        private StackLayout _row3;
        private StackLayout _contentStack;
        private Label _lblSums;
        private Label _lblLanridor;
        private Image _imgLanridor;
        private SfRotator _rotator;
        private List<SfRotatorItem> _rotatorItems;

        private bool _isPortrait;
        /// <summary>
        /// Base range name chosen by the buttons: "day", "week", "month" or "year". Every use adds
        /// the suffix "2" while the device is in landscape, so that orientation requests the longer
        /// series.
        /// </summary>
        private string _range = "";

        #region charts

        // chart 1: Umsatz
        private SfChart _chart1;
        /// <summary>
        /// These instances are replaced through the out parameters of CreateChart when the
        /// constructor runs CreateCharts.
        /// </summary>
        private StackingColumnSeries _columnSeries1 = new StackingColumnSeries();
        private StackingColumnSeries _columnSeries2 = new StackingColumnSeries();
        private StackingColumnSeries _columnSeries3 = new StackingColumnSeries();
        private StackingColumnSeries _columnSeries4 = new StackingColumnSeries();
        /// <summary>
        /// The top series carry only the estimated remainder of the current period, stacked above
        /// the actual column. CreateChart puts only the turnover one into its chart, and only when
        /// ShowEstimate is set.
        /// </summary>
        private StackingColumnSeries _columnSeries1top = new StackingColumnSeries();
        private StackingColumnSeries _columnSeries2top = new StackingColumnSeries();
        private StackingColumnSeries _columnSeries3top = new StackingColumnSeries();
        private StackingColumnSeries _columnSeries4top = new StackingColumnSeries();
        private SfChart _chart2;
        private SfChart _chart3;
        private SfChart _chart4;
        /// <summary>
        /// Moving-average lines. RefreshStatistics fills only the turnover one, and CreateChart
        /// adds each line to its chart only when ShowTrend is set.
        /// </summary>
        private LineSeries _lineSeries1;
        private LineSeries _lineSeries2;
        private LineSeries _lineSeries3;
        private LineSeries _lineSeries4;

        // font sizes
        private int fontSize1 = 18;
        /// <summary>
        /// These defaults are what CreateCharts reads, because the constructor runs it before
        /// InitScreen picks sizes for the device. Label fields built later in InitScreen use the
        /// chosen sizes.
        /// </summary>
        private int fontSize2 = 16;
        private int fontSize3 = 12;
        private int fontSize4 = 9;
        private int fontSize5 = 11;
        private int spacing = 3;
        private int padding = 3;

        #endregion

        /// <summary>
        /// Needs a non-null shop, because Title and CreateCharts read it before InitScreen's null
        /// check. The charts are made first so CreateControls can place them. The empty ShopStats
        /// gives the bindings a source until the first refresh, which OnAppearing starts.
        /// </summary>
        public StatisticsPage(ShopConfig shop)
        {
            _shop = shop;
            _stats = new ShopStats();   
            _range = "day";

            // calculated by device orientation
            _isPortrait = CrossDeviceOrientation.Current.CurrentOrientation == DeviceOrientations.Portrait ? true : false;

            this.Title = _shop.GetTitle;

            this.CreateCharts();
            this.InitScreen(_isPortrait);
            this.BindingContext = _stats;
        }

        /// <summary>
        /// Rebuilds the layout for the new orientation and then reloads data for that orientation's
        /// range variant, because portrait and landscape chart different spans.
        /// </summary>
        private async void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // calculated by device orientation
            _isPortrait = e.Orientation == DeviceOrientations.Portrait ? true : false;
            this.InitScreen(_isPortrait);

            await Task.Delay(100);
            this.RefreshStatistics(_isPortrait ? _range : _range + "2");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The static orientation event is followed only while the page is shown, so a closed
            // page is not kept alive by it. A turn made while another page was shown is caught up
            // here.
            CrossDeviceOrientation.Current.OrientationChanged += OnOrientationChanged;
            if (_isPortrait != (CrossDeviceOrientation.Current.CurrentOrientation == DeviceOrientations.Portrait))
            {
                _isPortrait = !_isPortrait;
                this.InitScreen(_isPortrait);
            }
            // Runs on every appearance, so returning from another page reloads the figures for the
            // current range and orientation.
            this.RefreshStatistics(_isPortrait ? _range : _range + "2");
            this.SubscribeMessages();
        }

        /// <summary>
        /// Detaches the orientation handler and the message subscription that OnAppearing attached,
        /// so a hidden page is not refreshed by either.
        /// </summary>
        protected override void OnDisappearing()
        {
            CrossDeviceOrientation.Current.OrientationChanged -= OnOrientationChanged;
            this.UnsubscribeMessages();
            base.OnDisappearing();
        }

        private void SubscribeMessages()
        {
            // Any "refresh" message reloads the current range; the MsgShop payload is not read.
            MessagingCenter.Subscribe<MsgShop>(this, "refresh", (MsgShop shopconfig) =>
            {
                this.RefreshStatistics(_isPortrait ? _range : _range + "2");
            });
        }

        private void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<MsgShop>(this, "refresh");
        }

        #region view

        /// <summary>
        /// Builds the four charts once; their series fields are filled through the out parameters
        /// and refilled later by RefreshChart. The toolbar items are added here, and this runs only
        /// from the constructor, so InitScreen rebuilds do not add them again.
        /// </summary>
        private void CreateCharts()
        {       
            // turnover
            _chart1 = CreateChart("turnover", out _columnSeries1, out _columnSeries1top, out _lineSeries1, "Umsatz".L10n() + " " + _shop.CurrencySymbol);
            _chart2 = CreateChart("orders", out _columnSeries2, out _columnSeries2top, out _lineSeries2, "Bestellungen".L10n());
            _chart3 = CreateChart("customers", out _columnSeries3, out _columnSeries3top, out _lineSeries3, "Neukunden".L10n());
            _chart4 = CreateChart("visitors", out _columnSeries4, out _columnSeries4top, out _lineSeries4, "Besucher".L10n());

            _btnRefresh = new ToolbarItem { IconImageSource = "icon_refresh", Command = new Command(() => { this.RefreshStatistics(_isPortrait ? _range : _range + "2"); }) };
            this.ToolbarItems.Add(_btnRefresh);

            _btnActions = new ToolbarItem { IconImageSource = "icon_actions", Command = new Command(() => { this.ShopActions(); }) };
            this.ToolbarItems.Add(_btnActions);


        }

        /// <summary>
        /// Chooses font sizes and padding by device type and screen height, then replaces Content
        /// with either the statistics layout or, for an inactive shop, a prompt to choose or add a
        /// shop. Every call builds new views, which is why it can run again on each orientation
        /// change.
        /// </summary>
        private void InitScreen(bool isPortrait = true)
        {
            if (_shop == null) return;

            // Tablets get the largest set; other devices are split by App.ScreenHeight, with
            // screens taller than 568 getting the middle set.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                this.fontSize1 = 30;
                this.fontSize2 = 30;
                this.fontSize3 = 22;
                this.fontSize4 = 14;
                this.fontSize5 = 18;
                this.spacing = 10;
                this.padding = 10;
            }
            else if (App.ScreenHeight > 568)
            {
                this.fontSize1 = 21;
                this.fontSize2 = 27;
                this.fontSize3 = 15;
                this.fontSize4 = 13;
                this.fontSize5 = 15;
                this.spacing = 5;
                this.padding = 5;
            }
            else
            {
                this.fontSize1 = 18;
                this.fontSize2 = 22;
                this.fontSize3 = 14;
                this.fontSize4 = 9;
                this.fontSize5 = 11;
                this.spacing = 3;
                this.padding = 3;
            }

            // These buttons only send the "addshop" or "adddemoshop" message; creating the shop is
            // left to the subscribers of those messages.
            _btnSelectShop = new Button { Text = "Bitte wählen Sie einen Shop aus.".L10n(), FontSize = fontSize1, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Transparent, Command = new Command(() => { MessagingCenter.Send<MsgShop>(new MsgShop(), "addshop"); }) };
            _btnAddDemoShop = new Button { Text = "Oder fügen Sie einen Demo-Shop hinzu.".L10n(), FontSize = fontSize3, BackgroundColor = Color.Transparent, Command = new Command(() => { MessagingCenter.Send<MsgShop>(new MsgShop(), "adddemoshop"); }) };
            _imgLanridor = new Image { Source = "lanridor.png" };
            // Both the image and the label below open the localized "url.lanridor" address with
            // the system launcher.
            _imgLanridor.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Xamarin.Essentials.Launcher.OpenAsync(new System.Uri("url.lanridor".L10n())); }) });
            _lblLanridor = new Label { Text = "msg.lanridor".L10n(), FontSize = 12, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            _lblLanridor.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Xamarin.Essentials.Launcher.OpenAsync(new System.Uri("url.lanridor".L10n())); }) });

            // Inactive shops get only the prompt. RefreshStatistics also returns early for them,
            // so no data is fetched.
            if (_shop.IsActive)
            {
                this.Content = this.CreateControls(isPortrait);
            }
            else
            {
                _contentStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };

                _frameSelectShop = new Frame { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, HasShadow = false, BackgroundColor = Color.Transparent, BorderColor = Color.FromHex(Settings.colorBorder), Padding = new Thickness(10), Content = _btnSelectShop };
                _contentStack.Children.Add(new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.CenterAndExpand, Spacing = 25, Children = { _frameSelectShop, _btnAddDemoShop } });
                _contentStack.Children.Add(new StackLayout { VerticalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Vertical, Padding = new Thickness(10, 10, 10, 20), Children = { _imgLanridor, _lblLanridor } });
                this.Content = _contentStack;
            }
        }

        /// <summary>
        /// Shows a loading dialog, fetches statistics for the given range, derives sums and colors,
        /// fills all chart series and sets the new data as BindingContext. Callers pass _range,
        /// plus "2" in landscape. If the credentials cannot be set, nothing is fetched. An answer
        /// with Success 0 shows an error toast and leaves the BindingContext and the charts
        /// unchanged.
        /// </summary>
        private async void RefreshStatistics(string range)
        {
            if (_shop == null) return;
            if (!_shop.IsActive) return;

            UserDialogs.Instance.ShowLoading();

            _stats = null;

            bool success = Api.SetCredentials(_shop.Shophost, _shop.ApiKey);
            if (success == true)
            {
                _stats = await Api.getShopStatistics(_shop.ShopId, range);
                // An answer for a range that is no longer selected is dropped; the refresh for the
                // selected one fills the screen and hides the loading dialog.
                if (range != (_isPortrait ? _range : _range + "2"))
                    return;

                if (_stats.Success == 0)
                {
                    this.ShowToast(ToastNotificationType.Error, "Achtung".L10n(), "Die Daten konnten nicht aktualisiert werden. Besteht eine Datenverbindung und ist der Shop erreichbar?".L10n());
                }
                else
                {

                    // All sums start from zero and are accumulated from the data points below.
                    // AverageTurnover first collects the turnover and is divided after the loop.
                    _stats.Statistics.SumOrders = 0;
                    _stats.Statistics.SumTurnover = 0;
                    _stats.Statistics.SumVisitors = 0;
                    _stats.Statistics.SumNewCustomers = 0;
                    _stats.Statistics.AverageTurnover = 0;

                    // sums und average berechnen, und letzten datenpunkte löschen (unvollständig)
                    int count = 0;
                    foreach (TurnoverData data in _stats.Statistics.Data)
                    {
                        bool isIncluded = true;
                        // From API version 4, day and month ranges leave the last element of Data
                        // out of the sums. RefreshChart draws that element first, with the
                        // earliest label, because it walks Data in reverse.
                        if (_shop.ApiVersion >= 4)
                        {
                            if (range == "day" || range == "day2" || range == "month" || range == "month2")
                                isIncluded = data.Equals(_stats.Statistics.Data.Last()) ? false : true;
                        }
                        
                        if (isIncluded)
                        { 
                            _stats.Statistics.SumOrders += data.Orders;
                            _stats.Statistics.SumTurnover += data.Turnover;
                            _stats.Statistics.SumVisitors += data.Visitors;
                            _stats.Statistics.SumNewCustomers += data.NewCustomers;
                            _stats.Statistics.AverageTurnover += data.Turnover;

                            count++;
                        }
                    }
                    // Average basket: the total turnover divided by the number of orders, not by
                    // the number of points. For example, 1200 over 40 orders gives 30. With no
                    // orders the result is 0, so there is no division by zero.
                    _stats.Statistics.AverageTurnover = _stats.Statistics.SumOrders > 0 ? _stats.Statistics.AverageTurnover / _stats.Statistics.SumOrders : 0;

                    // Builds one brush per data point, which the custom palette applies in point
                    // order. Chart point 0 is the last element of Data because RefreshChart
                    // reverses the order. So for API 4 day and month ranges, the point left out of
                    // the sums is drawn in the lighter accent color.
                    List<Color> list = new List<Color>();
                    for (int i = 0; i < _stats.Statistics.Data.Count; i++) {
                        if (_shop.ApiVersion >= 4 && i == 0)
                        {
                            if (range == "day" || range == "day2" || range == "month" || range == "month2")
                                list.Add(Color.FromHex(Settings.colorAccentLight));
                            else
                                list.Add(Color.FromHex(Settings.colorAccent));
                        }
                        else
                            list.Add(Color.FromHex(Settings.colorAccent));
                    }

                    // The new ShopStats becomes the BindingContext so the label fields show the
                    // new sums; the charts get their data through ItemsSource instead.
                    this.BindingContext = _stats;
                    // Type codes: 0 is turnover with the moving average, 1 orders, 2 new
                    // customers, 3 visitors, and 10 the estimated remainder for the turnover top
                    // series.
                    this.RefreshChart(0, range, _columnSeries1, _lineSeries1);
                    this.RefreshChart(1, range, _columnSeries2, null);
                    this.RefreshChart(2, range, _columnSeries3, null);
                    this.RefreshChart(3, range, _columnSeries4, null);
                    this.RefreshChart(10, range, _columnSeries1top, null);
                    // All five series share the same brush list instance.
                    _columnSeries1.ColorModel.Palette = ChartColorPalette.Custom;
                    _columnSeries1.ColorModel.CustomBrushes = list;
                    _columnSeries2.ColorModel.Palette = ChartColorPalette.Custom;
                    _columnSeries2.ColorModel.CustomBrushes = list;
                    _columnSeries3.ColorModel.Palette = ChartColorPalette.Custom;
                    _columnSeries3.ColorModel.CustomBrushes = list;
                    _columnSeries4.ColorModel.Palette = ChartColorPalette.Custom;
                    _columnSeries4.ColorModel.CustomBrushes = list;
                    _columnSeries1top.ColorModel.Palette = ChartColorPalette.Custom;
                    _columnSeries1top.ColorModel.CustomBrushes = list;
                    // The moving-average line is hidden for year ranges, for which GDTitle below
                    // is also empty.
                    _lineSeries1.IsVisible = range == "year" || range == "year2" ? false : true;

                    // Names the averaging window for the trend tooltip; any range not listed,
                    // including the year ranges, gets an empty text.
                    this.GDTitle = range == "day" ? "Gleitender Durchschnitt 28 Tage" :
                        range == "day2" ? "Gleitender Durchschnitt 56Tage" :
                        range == "week" ? "Gleitender Durchschnitt 16 Wochen" :
                        range == "week2" ? "Gleitender Durchschnitt 24 Wochen" :
                        range == "month" ? "Gleitender Durchschnitt 24 Monate" :
                        range == "month2" ? "Gleitender Durchschnitt 48 Monate" : "";

                    // CheckPluginVersion is async void, so this method goes on to HideLoading
                    // while an update alert may still be open.
                    this.CheckPluginVersion(_shop, _stats.PluginVersion);
                }
            }
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Vertical field with a small title over a large bold value bound through the given
        /// binding. A labelWidth of 0 means half the screen width. The value starts with the text
        /// "-".
        /// </summary>
        private StackLayout LargeLabelField(string title, Binding binding, Color backgroundColor, int labelWidth = 0)
        {
            Label _title = new Label { Text = title, FontSize = fontSize4 };
            Label value = new Label { Text = "-", FontSize = fontSize2, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.End };
            value.SetBinding(Label.TextProperty, binding);

            StackLayout stack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, WidthRequest = labelWidth == 0 ? App.ScreenWidth / 2 : labelWidth, Padding = new Thickness(padding, padding, padding, padding), BackgroundColor = backgroundColor, Children = { _title, value } };
            return stack;
        }

        /// <summary>
        /// Same layout as LargeLabelField, but the value uses the medium font size fontSize3.
        /// </summary>
        private StackLayout MediumLabelField(string title, Binding binding, Color backgroundColor, int labelWidth = 0)
        {
            Label _title = new Label { Text = title, FontSize = fontSize4 };
            Label value = new Label { Text = "-", FontSize = fontSize3, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.End };
            value.SetBinding(Label.TextProperty, binding);

            StackLayout stack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, WidthRequest = labelWidth == 0 ? App.ScreenWidth / 2 : labelWidth, Padding = new Thickness(padding, padding, padding, padding), BackgroundColor = backgroundColor, Children = { _title, value } };
            return stack;
        }

        /// <summary>
        /// Title and value side by side in one horizontal row, with the value pushed to the right
        /// end and both drawn in the text color.
        /// </summary>
        private StackLayout SmallLabelField(string title, Binding binding, Color backgroundColor, int labelWidth = 0)
        {
            Label _title = new Label { Text = title, HorizontalOptions = LayoutOptions.Start, FontSize = fontSize4, TextColor = Color.FromHex(Settings.colorText) };
            Label value = new Label { Text = "-", HorizontalOptions = LayoutOptions.EndAndExpand, FontSize = fontSize3, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.End, TextColor = Color.FromHex(Settings.colorText) };
            value.SetBinding(Label.TextProperty, binding);

            StackLayout stack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, WidthRequest = labelWidth == 0 ? App.ScreenWidth / 2 : labelWidth, Padding = new Thickness(padding, padding, padding, padding), BackgroundColor = backgroundColor, Children = { _title, value } };
            return stack;
        }

        /// <summary>
        /// Create a SfChart.
        /// </summary>
        private SfChart CreateChart(string group, out StackingColumnSeries columnSeries, out StackingColumnSeries columnSeries2, out LineSeries lineSeries, string chartTitle)
        {
            // chart
            SfChart chart = new SfChart { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0), MinimumHeightRequest = 10, MinimumWidthRequest = 10 };

            // The chart fonts read the current size fields; when the constructor runs this, those
            // still hold the field defaults.
            chart.Title.Text = chartTitle;
            chart.Title.FontSize = fontSize3;
            chart.Title.FontAttributes = FontAttributes.Bold;
            chart.Title.TextColor = Color.FromHex(Settings.colorText);

            // An interval of 1 on the category axis labels every category of the range rather than
            // skipping some.
            CategoryAxis primaryAxis = new CategoryAxis();
            primaryAxis.Interval = 1;
            primaryAxis.Title.FontSize = fontSize5;
            chart.PrimaryAxis = primaryAxis;

            NumericalAxis secondaryAxis = new NumericalAxis();
            secondaryAxis.Title.FontSize = fontSize4;
            chart.SecondaryAxis = secondaryAxis;

            // add charts columns

            columnSeries = new StackingColumnSeries();

            // Shares its grouping label with the estimate series of the same chart, so both stack
            // into one column per label.
            columnSeries.GroupingLabel = group;
            columnSeries.AnimationDuration = 0.3;
            columnSeries.EnableAnimation = true;

            // Data labels are turned upright and formatted without decimals. LabelsAuto lets the
            // chart place them; otherwise they sit inside the column.
            columnSeries.DataMarker = new ChartDataMarker();
            columnSeries.DataMarker.LabelStyle.LabelFormat = "#,##0";
            columnSeries.DataMarker.LabelStyle.FontSize = 15;
            columnSeries.DataMarker.LabelStyle.Angle = -90d;
            columnSeries.DataMarker.LabelStyle.LabelPosition = _shop.LabelsAuto ? DataMarkerLabelPosition.Auto : DataMarkerLabelPosition.Inner;
            columnSeries.DataMarker.LabelStyle.TextColor = Color.FromHex(Settings.colorText);
            columnSeries.DataMarker.LabelStyle.BackgroundColor = Color.Transparent;
            columnSeries.AnimationDuration = 0.3;
            columnSeries.EnableAnimation = true;

            columnSeries.EnableTooltip = true;

            columnSeries.EnableDataPointSelection = true;
            columnSeries.SelectedDataPointColor = Color.FromHex(Settings.colorBackgroundHighlight);
            // Starts empty; RefreshChart assigns a new list on each refresh.
            columnSeries.ItemsSource = new List<ChartDataPoint>();

            chart.Series.Add(columnSeries);

            // The tooltip behavior applies to the whole chart and uses the same number format as
            // the data labels.
            ChartTooltipBehavior toolTipBehavior = new ChartTooltipBehavior
            {
                FontSize = 20f,
                FontFamily = "Arial",
                Margin = new Thickness(5, 5, 5, 5),
                BackgroundColor = Color.FromHex(Settings.colorBackgroundButton),
                TextColor = Color.FromHex(Settings.colorText),
                BorderColor = Color.FromHex(Settings.colorAccent),
                LabelFormat = "#,##0"
            };

            chart.ChartBehaviors.Add(toolTipBehavior);

            // Always created so the out parameter has a value, but only added to the chart for
            // turnover with ShowEstimate. An accent outline with a transparent fill makes the
            // estimate appear as an empty box above the actual turnover.
            columnSeries2 = new StackingColumnSeries();
            if (_shop.ShowEstimate && group == "turnover")
            {
                columnSeries2.GroupingLabel = group;
                columnSeries2.AnimationDuration = 0.3;
                columnSeries2.EnableAnimation = true;
                columnSeries2.StrokeColor = Color.FromHex(Settings.colorAccent);
                columnSeries2.Color = Color.Transparent;

                columnSeries2.DataMarker = new ChartDataMarker();
                columnSeries2.DataMarker.ShowLabel = false;
                columnSeries2.AnimationDuration = 0.3;
                columnSeries2.EnableAnimation = true;

                columnSeries2.ItemsSource = new List<ChartDataPoint>();

                chart.Series.Add(columnSeries2);
            }

            // Created even without ShowTrend, because RefreshStatistics sets IsVisible on the
            // turnover line in every case.
            lineSeries = new LineSeries();
            if (_shop.ShowTrend)
            {
                lineSeries.Color = Color.FromHex(Settings.colorGray);
                lineSeries.AnimationDuration = 0.3;
                lineSeries.EnableAnimation = true;
                lineSeries.EnableTooltip = true;

                // The tooltip label binds to the page's GDTitle instead of the data point, so it
                // names the averaging window rather than showing a value.
                DataTemplate tmpl = new DataTemplate(() =>
                {
                    Label label = new Label { TextColor = Color.FromHex(Settings.colorText), FontSize = fontSize5 };
                    label.BindingContext = this;
                    label.SetBinding(Label.TextProperty, "GDTitle");

                    Frame frame = new Frame { Padding = new Thickness(3, 3, 3, 3), HasShadow = false, BackgroundColor = Color.Transparent, Content = label };

                    return frame;
                });

                lineSeries.TooltipTemplate = tmpl;
                lineSeries.ItemsSource = new List<ChartDataPoint>();
                chart.Series.Add(lineSeries);
            }

            return chart;
        } 

        /// <summary>
        /// Calculates the year week number.
        /// </summary>
        private int Weeknumber(DateTime dt)
        {
            // Uses the current culture's week rule and first weekday, so the same date can give
            // different week numbers under other regional settings.
            var ci = System.Globalization.DateTimeFormatInfo.CurrentInfo;
            return ci.Calendar.GetWeekOfYear(dt, ci.CalendarWeekRule, ci.FirstDayOfWeek);
        }

        /// <summary>
        /// Refresh chart with given data.
        /// </summary>
        private void RefreshChart(int type, string range, StackingColumnSeries columnSeries, LineSeries smaSeries = null)
        {
            // Builds one point per data element, walking Data in reverse: pos 0 is the last
            // element and gets the earliest label, and pos dataCount - 1 is Data[0] and gets the
            // latest. Labels are derived from the shop's current time, not read from the data.
            List <ChartDataPoint> chartDataPoint = new List<ChartDataPoint>();
            List<ChartDataPoint> smaDataPoint = new List<ChartDataPoint>();
            int dataCount = _stats.Statistics.Data.Count();
            string label = string.Empty;
            int pos = 0;

            // A missing time zone falls back to Europe/Berlin, and that value is written back into
            // _stats.
            if (_stats.TimeZone == null || _stats.TimeZone == "")
            {
                _stats.TimeZone = "Europe/Berlin";
            }

            TimeZoneInfo shopTimeZone = TimeZoneInfo.FindSystemTimeZoneById(_stats.TimeZone);
            // dt is the current time in the shop's time zone; it drives both the labels and the
            // estimate factors.
            DateTime dt = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, shopTimeZone);

            foreach (TurnoverData item in Enumerable.Reverse(_stats.Statistics.Data))
            {
                // From API version 4, day and month labels move one period further back. For day,
                // shift 0 makes pos 6 give dt + 6 - 6 = today, while shift 1 makes pos 7 give dt +
                // 7 - 6 - 1 = today.
                int labelShift = _shop.ApiVersion < 4 ? 0 : 1;

                // An empty range is labelled like "day".
                if (range == "day" || range == "")
                {
                    label = dt.AddDays(pos - 6 - labelShift).ToString("dd.MM");
                }
                else if (range == "day2")
                {
                    label = dt.AddDays(pos - 28 - labelShift).ToString("dd.MM");
                }
                else if (range == "week")
                {
                    // Week labels step seven days per position, since pos + (pos - 7) * 6 equals 7
                    // * pos - 42. So pos 0 is six weeks back and pos 6 is the current week. Only
                    // the pos 0 label has no "KW " prefix.
                    label = ((pos == 0 ? "" : "KW ") + this.Weeknumber(dt.AddDays(pos + (pos - 7) * 6))).ToString();
                }
                else if (range == "week2")
                {
                    // The same seven-day step, offset as 7 * pos - 90, so pos 0 lies 90 days back.
                    label = ((pos == 0 ? "" : "KW ") + this.Weeknumber(dt.AddDays(pos + (pos - 15) * 6))).ToString();
                }
                else if (range == "month")
                {
                    // Months appear as two-digit numbers; with shift 0, pos 11 is the current
                    // month, and pos 23 for month2.
                    label = dt.AddMonths(pos - 11 - labelShift).ToString("MM");
                }
                else if (range == "month2")
                {
                    label = dt.AddMonths(pos - 23 - labelShift).ToString("MM");
                }
                else if (range == "year")
                {
                    // Year labels have no shift: pos 4, or pos 9 for year2, is the current year.
                    label = dt.AddYears(pos - 4).ToString("yyyy");
                }
                else if (range == "year2")
                {
                    label = dt.AddYears(pos - 9).ToString("yyyy");
                }

                if (type == 0)
                {
                    chartDataPoint.Add(new ChartDataPoint(label, Convert.ToDouble(item.Turnover)));

                    // The average line is built only for the turnover chart and only when the
                    // answer carries Gd.
                    if (smaSeries != null && _stats.Statistics.Gd != null)
                    {
                        try
                        {
                            // Count - pos - 1 is the index of the current item in the unreversed
                            // Data, so each moving-average value sits under its own column. When
                            // Gd is shorter than Data, that column gets an empty point, so the
                            // later points stay under their columns.
                            smaDataPoint.Add(new ChartDataPoint("", _stats.Statistics.Gd[_stats.Statistics.Data.Count - pos - 1]));
                        }
                        catch (Exception e) { smaDataPoint.Add(new ChartDataPoint("", double.NaN)); }
                    }
                }
                else if (type == 1)
                    chartDataPoint.Add(new ChartDataPoint(label, Convert.ToDouble(item.Orders)));
                else if (type == 2)
                    chartDataPoint.Add(new ChartDataPoint(label, Convert.ToDouble(item.NewCustomers)));
                else if (type == 3)
                    chartDataPoint.Add(new ChartDataPoint(label, Convert.ToDouble(item.Visitors)));

                // Type 10 is not part of the else-if chain above, so for it the loop adds only the
                // estimate point.
                if (type == 10)
                {
                    // Scales the turnover of the current period to the full period by the share of
                    // it already elapsed in shop time; only the missing part is charted.
                    double estimate = 0;

                    if (range == "day" || range == "day2")
                    {
                        // Day: 300 earned by 14:30 gives 300 / 15 * 24 = 480.
                        estimate = item.Turnover / (dt.Hour + 1) * 24;
                    }
                    else if (range == "week" || range == "week2")
                    {
                        // Scales the turnover so far to the whole week, Monday being its first day.
                        // Example: 200 on a Tuesday gives 200 / 2 * 7 = 700. On Sunday the week is
                        // complete and nothing is added.
                        if (dt.DayOfWeek == DayOfWeek.Sunday)
                        {
                            estimate = 0;
                        }
                        else
                            estimate = item.Turnover / (int)dt.DayOfWeek * 7;
                    }
                    else if (range == "month" || range == "month2")
                    {
                        // Month: 1000 on day 10 of a 30-day month gives 1000 / 10 * 30 = 3000.
                        // Year: 600 in March gives 600 / 3 * 12 = 2400.
                        estimate = item.Turnover / dt.Day * DateTime.DaysInMonth(dt.Year, dt.Month);
                    }
                    else if (range == "year" || range == "year2")
                        estimate = item.Turnover / dt.Month * 12;

                    // Only the last position, Data[0] with the newest label, gets a value: the
                    // estimate minus what has been earned, for example 480 - 300 = 180 stacked
                    // above the day column. Every other position gets 0, so nothing stacks on it,
                    // and a zero estimate such as on Sunday adds nothing.
                    chartDataPoint.Add(new ChartDataPoint(label, pos == dataCount - 1 && estimate > 0 ? estimate - item.Turnover : 0));
                }
                pos++;
            }

            // New lists replace the previous ItemsSource objects, so the charts redraw with the
            // new points.
            columnSeries.ItemsSource = chartDataPoint;
            if (smaSeries != null)
                smaSeries.ItemsSource = smaDataPoint;
        }

        /// <summary>
        /// Builds the statistics layout. In portrait it holds today's figures, the open counters,
        /// the chart rotator, the range sums and the range buttons; in landscape it holds only the
        /// rotator and the buttons. Binding paths resolve against the ShopStats set as
        /// BindingContext.
        /// </summary>
        private StackLayout CreateControls(bool isPortrait = true)
        {
            _stack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0, Padding = new Thickness(0, 0, 0, 0) };

            if (isPortrait)
            {
                // row 1
                StackLayout lb1 = LargeLabelField("Bestellungen heute".L10n(), new Binding { Path = "Statistics.TodayOrders", StringFormat = "{0:N0}" }, Color.FromHex(Settings.colorPrimary));
                StackLayout lb2 = LargeLabelField("Umsatz heute".L10n(), new Binding { Path = "Statistics.TodayTurnover", StringFormat = "{0:N0} " + _shop.CurrencySymbol }, Color.FromHex(Settings.colorPrimary));
                lb1.WidthRequest = App.ScreenWidth / 2;
                lb2.WidthRequest = App.ScreenWidth / 2;

                _row1 = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    Children = 
                    {
                        lb1, lb2
                    }
                };

                // row 2 - actual

                _row2 = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    Padding = new Thickness(0, 5, 0, 0),
                    Children = {
                        SmallLabelField("Offene Bestellungen".L10n(), new Binding { Path = "Statistics.OrdersOpen", StringFormat = "{0:N0}" }, Color.FromHex(Settings.colorLightPrimary), App.ScreenWidth / 3),
                        SmallLabelField("In Bearbeitung".L10n(), new Binding { Path = "Statistics.OrdersPending", StringFormat = "{0:N0}" }, Color.FromHex(Settings.colorLightPrimary), App.ScreenWidth / 3),
                        SmallLabelField("Aktuelle Nutzer".L10n(), new Binding { Path = "Statistics.CurrentUsers", StringFormat = "{0:N0}" }, Color.FromHex(Settings.colorLightPrimary), App.ScreenWidth / 3)
                    }
                };

                _stack.Children.Add(_row1);
                _stack.Children.Add(_row2);
            }

            // Buttons
            int heightRequest = 50;
            // iOS phones get 40; every other case keeps 50.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        heightRequest = 40;
                        break;
                    case Device.Android:
                        heightRequest = 50;
                        break;
                }
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                heightRequest = 50;
            }

            // Each rotator item wraps one of the chart instances built in the constructor, so the
            // charts and their series outlive layout rebuilds.
            _rotator = new SfRotator { NavigationStripMode = NavigationStripMode.Thumbnail, NavigationStripPosition = NavigationStripPosition.Right, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 0, 0, 0), MinimumHeightRequest = 10 };
            _stack.Children.Add(_rotator);

            _rotatorItems = new List<SfRotatorItem>();
            _rotatorItems.Add(new SfRotatorItem { ItemContent = new ChartView(_chart1) });
            _rotatorItems.Add(new SfRotatorItem { ItemContent = new ChartView(_chart2) });
            _rotatorItems.Add(new SfRotatorItem { ItemContent = new ChartView(_chart3) });
            _rotatorItems.Add(new SfRotatorItem { ItemContent = new ChartView(_chart4) });
            _rotator.ItemsSource = _rotatorItems;

            if (isPortrait)
            {
                _lblSums = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.End, FontSize = fontSize3, FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 5, 0, 5) };
                // RangeText comes from the ShopStats BindingContext, like the other field
                // bindings.
                _lblSums.SetBinding(Label.TextProperty, "RangeText");
                _stack.Children.Add(_lblSums);

                // Sums row: order, new-customer and visitor counts on the left half; average
                // basket, conversion and total turnover on the right.
                _row3 = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.End, Children = { 
                    new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, WidthRequest = App.ScreenWidth / 2, Children = { 
                        SmallLabelField("Bestellungen".L10n(), new Binding { Path = "Statistics.SumOrders", StringFormat = "{0:N0}" }, Color.FromHex(Settings.colorLightPrimary), 0),
                        SmallLabelField("Neukunden".L10n(), new Binding { Path = "Statistics.SumNewCustomers", StringFormat = "{0:N0}" }, Color.FromHex(Settings.colorLightPrimary), 0),
                        SmallLabelField("Besucher".L10n(), new Binding { Path = "Statistics.SumVisitors", StringFormat = "{0:N0}" }, Color.FromHex(Settings.colorLightPrimary), 0),
                    } },
                    new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, WidthRequest = App.ScreenWidth / 2, Children = {
                        new StackLayout { Orientation = StackOrientation.Vertical, Children = {
                            MediumLabelField("ø Warenkorb".L10n(), new Binding { Path = "Statistics.AverageTurnover", StringFormat = "{0:N0} " + _shop.CurrencySymbol }, Color.FromHex(Settings.colorPrimary), App.ScreenWidth / 4),
                            MediumLabelField("Konversion".L10n(), new Binding { Path = "Statistics.Conversion", StringFormat = "{0:0.00} %" }, Color.FromHex(Settings.colorPrimary), App.ScreenWidth / 4),
                        } },
                        LargeLabelField("Umsatz".L10n(), new Binding { Path = "Statistics.SumTurnover", StringFormat = "{0:N0} " + _shop.CurrencySymbol }, Color.FromHex(Settings.colorPrimary), 0),                        
                    } },

                } };

                _stack.Children.Add(_row3);
            }
            
            // create segmented view
            PushButtons buttonGroup = new PushButtons(StackOrientation.Horizontal) { Padding = new Thickness(0, 10, 0, 0), VerticalOptions = LayoutOptions.End };
            // Pressed is set from _range, so the current selection is marked again after each
            // rebuild.
            buttonGroup.Add(new PushButton { Index = "year", Text = "Jahre".L10n(), HeightRequest = heightRequest, WidthRequest = (App.ScreenWidth / 4) - 30, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, Pressed = this._range == "year" });
            buttonGroup.Add(new PushButton { Index = "month", Text = "Monate".L10n(), HeightRequest = heightRequest, WidthRequest = (App.ScreenWidth / 4) - 30, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, Pressed = this._range == "month" });
            buttonGroup.Add(new PushButton { Index = "week", Text = "Wochen".L10n(), HeightRequest = heightRequest, WidthRequest = (App.ScreenWidth / 4) - 30, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, Pressed = this._range == "week" });
            buttonGroup.Add(new PushButton { Index = "day", Text = "Tage".L10n(), HeightRequest = heightRequest, WidthRequest = (App.ScreenWidth / 4) - 30, DeselectedColor = Color.FromHex(Settings.colorBackgroundButton), DeselectedTextColor = Color.FromHex(Settings.colorAccent), SelectedColor = Color.FromHex(Settings.colorDarkPrimary), SelectedTextColor = Color.White, Pressed = this._range == "day" });
            // A press stores the button's Index as the base range name and reloads with the suffix
            // for the current orientation.
            buttonGroup.SelectedAction += (obj) =>
            {
                if (obj == null)
                    return;
                PushButton button = (PushButton)obj;
                this._range = button.Index;
                this.RefreshStatistics(_isPortrait ? _range : _range + "2");
            };

            _stack.Children.Add(buttonGroup);

            return _stack;
        }

        #endregion

        #region actions

        /// <summary>
        /// Opens the actions page for the same shop on the navigation stack.
        /// </summary>
        private void ShopActions()
        {
            Navigation.PushAsync(new ActionsPage(_shop));
        }

        #endregion

        #region update

        /// <summary>
        /// Show plugin update message.
        /// </summary>
        public async void CheckPluginVersion(ShopConfig shop, string PluginVersion)
        {
            // The notice appears at most once per shop: UpdateMsgShown is set by every path below
            // that runs a check, whether or not an alert was shown. A null version returns without
            // setting it.
            if (shop.UpdateMsgShown) return;

            if (PluginVersion == null) return;

            // An empty version string always shows the update notice.
            if (PluginVersion == "")
            {
                await DisplayAlert("New Version".L10n(), "msg.updateplugin".L10n(), "OK".L10n());

                // Realm only allows changes to managed objects inside a write transaction; the
                // commit stores the flag.
                using (var trans = Api.DB.BeginWrite())
                {
                    shop.UpdateMsgShown = true;
                    trans.Commit();
                }
                return;
            }

            // The minimum depends on whether Api targets Shopware 6. For example, a minimum of
            // 1.4.0 against an installed 1.3.2 makes CompareTo positive and shows the alert, while
            // an equal or newer version gives 0 or less.
            Version minPluginVersion = new Version(Api.IsShopware6 ? Api.MINIMUM_REQUIRED_VERSION6 : Api.MINIMUM_REQUIRED_VERSION);
            // A version that Version cannot read, for example one part or a suffix as in "2" or
            // "1.3.0-beta", is not compared and shows no notice.
            Version.TryParse(PluginVersion, out Version actualPluginVersion);
            int comparison = actualPluginVersion == null ? 0 : minPluginVersion.CompareTo(actualPluginVersion);
            if (comparison > 0)
            {
                await DisplayAlert("New Version".L10n(), "msg.updateplugin".L10n(), "OK".L10n());
            }

            // Also reached when the version is current, so later refreshes skip the comparison.
            using (var trans = Api.DB.BeginWrite())
            {
                shop.UpdateMsgShown = true;
                trans.Commit();
            }
        }

        #endregion region
    }
}
