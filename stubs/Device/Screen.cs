// Device stand-in: draws the visible page as text and numbers everything a command can act on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using FFImageLoading.Forms;
using StandIns;
using Syncfusion.ListView.XForms;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.SfRotator.XForms;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace DeviceStandIn
{
    /// <summary>Something on the screen a command can act on.</summary>
    public class Target
    {
        public int Number;
        public string Text = "";
        public string Label = "";
        public Action Tap;
        public Action<string> Type;
        public Switch Switch;
        public Cell Row;
        public ListView PullToRefresh;
    }

    public class Screen
    {
        public List<Target> Targets { get; } = new List<Target>();
        public List<SfPicker> OpenPickers { get; } = new List<SfPicker>();

        Target Add(Target target)
        {
            target.Number = Targets.Count + 1;
            Targets.Add(target);
            return target;
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                default: return source?.ToString();
            }
        }

        /// <summary>The page the user sees: the top modal, else the open flyout, else the detail's page.</summary>
        public static Page VisiblePage(Application app, bool withFlyout)
        {
            var modal = app.MainPage.Navigation.ModalStack.LastOrDefault();
            var page = modal ?? app.MainPage;
            if (modal == null && page is FlyoutPage flyout)
                page = withFlyout && flyout.IsPresented ? flyout.Flyout : flyout.Detail;
            while (page is NavigationPage navigation)
                page = navigation.CurrentPage;
            return page;
        }

        public IEnumerable<string> Draw(Application app)
        {
            Targets.Clear();
            OpenPickers.Clear();
            var page = VisiblePage(app, true);
            var lines = new List<string>();
            var root = app.MainPage as FlyoutPage;
            var header = "=== " + page.Title + " ===";
            if (root != null && root.IsPresented && app.MainPage.Navigation.ModalStack.Count == 0)
                header += " (menu)";
            else if (page.Navigation.NavigationStack.Count > 1)
                header += " (back)";
            lines.Add(header);
            var toolbar = page.ToolbarItems.Select(item =>
            {
                var text = item.Text ?? Source(item.IconImageSource);
                return $"[{Add(new Target { Text = text, Tap = () => ((IMenuItemController)item).Activate() }).Number}] ({text})";
            }).ToList();
            if (toolbar.Count > 0)
                lines.Add("toolbar: " + string.Join(" ", toolbar));
            lines.AddRange(Draw(page));

            foreach (var popup in SfPopupLayout.Open.ToList())
            {
                lines.Add("--- popup: " + popup.PopupView.HeaderTitle + " ---");
                if (popup.Content != null)
                    lines.AddRange(Draw(popup.Content));
                lines.Add(Button(popup.PopupView.AcceptButtonText, popup.Accept) + "  " + Button(popup.PopupView.DeclineButtonText, popup.Decline));
            }
            foreach (var picker in OpenPickers)
            {
                lines.Add("--- picker: " + picker.HeaderText + " ---");
                foreach (var item in picker.Items)
                    lines.Add((Equals(item, picker.SelectedItem) ? "  * " : "    ") + picker.TextOf(item));
                if (picker.FooterView != null)
                    lines.AddRange(Draw(picker.FooterView));
                else if (picker.ShowFooter)
                    lines.Add(Button("OK", picker.PressOk) + "  " + Button("Cancel", picker.PressCancel));
            }
            foreach (var question in DeviceSeam.Questions)
            {
                var buttons = string.Concat(question.Buttons.Select(b => " [" + b + "]"));
                var value = question.Value != null ? " = \"" + question.Value + "\"" : "";
                var hint = question.Kind == "camera" ? " (scan TEXT / cancel)" : question.Kind == "prompt" ? " (answer VALUE / cancel)" : "";
                lines.Add($"? {question.Kind}: {question.Text}{value}{buttons}{hint}");
            }
            if (DeviceSeam.Loading != null)
                lines.Add("(loading" + (DeviceSeam.Loading != "" ? ": " + DeviceSeam.Loading : "") + ")");
            lines.AddRange(DeviceSeam.Notices.Select(n => "! " + n));
            DeviceSeam.Notices.Clear();
            return lines;
        }

        string Button(string text, Action tap)
        {
            return $"[{Add(new Target { Text = text, Tap = tap }).Number}] ({text})";
        }

        static string Flat(IEnumerable<string> lines) => string.Join("  ", lines.Where(l => l.Trim() != ""));

        /// <summary>The texts of a cell's views on one line.</summary>
        IEnumerable<string> DrawCell(Cell cell)
        {
            switch (cell)
            {
                case ViewCell viewCell: return Draw(viewCell.View);
                case TextCell textCell: return new[] { textCell.Text, textCell.Detail };
                default: return new[] { cell.ToString() };
            }
        }

        string Row(Target target, Cell cell)
        {
            var actions = cell.ContextActions.Count > 0 ? "  {" + string.Join(" | ", cell.ContextActions.Select(a => a.Text)) + "}" : "";
            target.Row = cell;
            target.Text = Flat(DrawCell(cell));
            return $"[{Add(target).Number}] {target.Text}{actions}";
        }

        List<string> Draw(Element element)
        {
            var lines = new List<string>();
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return lines;

            switch (element)
            {
                case SfPicker picker:
                    if (picker.IsOpen)
                        OpenPickers.Add(picker);
                    return lines;
                case SfChart chart:
                    lines.Add("chart " + chart.Title.Text + ":");
                    int n = 0;
                    foreach (var series in chart.Series.Where(s => s.IsVisible))
                    {
                        var format = series.DataMarker?.LabelStyle.LabelFormat ?? "#,##0.##";
                        var points = series.Points().Select(p => (p.Key?.ToString() is string x && x != "" ? x + "=" : "") + p.Value.ToString(format, CultureInfo.CurrentCulture)).ToList();
                        lines.Add($"  {++n} {series.GetType().Name.Replace("Series", "").ToLowerInvariant()}: " + (points.Count > 0 ? string.Join(", ", points) : "(no data)"));
                    }
                    return lines;
                case SfRotator rotator:
                    foreach (var item in rotator.ItemsSource ?? Enumerable.Empty<SfRotatorItem>())
                        lines.AddRange(Draw(item.ItemContent));
                    return lines;
                case SfListView sfList:
                    var rows = sfList.Rows;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var index = i;
                        lines.Add(Row(new Target { Tap = () => sfList.Tap(index) }, rows[i]));
                    }
                    if (rows.Count == 0)
                        lines.Add("(empty list)");
                    return lines;
                case ListView list:
                    if (list.IsPullToRefreshEnabled)
                        lines.Add($"[{Add(new Target { Text = "pull to refresh", PullToRefresh = list }).Number}] (pull to refresh)");
                    var items = list.TemplatedItems;
                    for (int i = 0; i < items.Count; i++)
                    {
                        var cell = items[i];
                        var index = i;
                        lines.Add(Row(new Target { Tap = () => list.NotifyRowTapped(index, cell) }, cell));
                    }
                    if (items.Count == 0)
                        lines.Add("(empty list)");
                    return lines;
                case WebView web:
                    // Nothing is loaded: an HTML source shows its text with tags stripped, and a
                    // URL source shows only the URL.
                    var html = (web.Source as HtmlWebViewSource)?.Html ?? (web.Source as UrlWebViewSource)?.Url ?? "";
                    html = Regex.Replace(html, @"<(br|/p|/h\d|/div|/li)[^>]*>", "\n", RegexOptions.IgnoreCase);
                    html = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", ""));
                    lines.AddRange(html.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l != ""));
                    return lines;
                case SfNumericUpDown number:
                    lines.Add($"[{Add(new Target { Text = "number", Label = LabelOf(number), Type = v => number.Value = double.Parse(v, CultureInfo.InvariantCulture) }).Number}] <{number.Value}>");
                    return lines;
                case SearchBar search:
                    lines.Add($"[{Add(new Target { Text = search.Placeholder ?? "", Label = LabelOf(search), Type = v => search.Text = v }).Number}] search \"{search.Placeholder}\": \"{search.Text}\"");
                    return lines;
                case Entry entry:
                    var shown = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                    lines.Add($"[{Add(new Target { Text = entry.Placeholder ?? "", Label = LabelOf(entry), Type = v => entry.Text = v }).Number}] entry \"{entry.Placeholder}\": \"{shown}\"");
                    return lines;
                case Switch sw:
                    lines.Add($"[{Add(new Target { Text = "switch", Label = LabelOf(sw), Switch = sw }).Number}] ({(sw.IsToggled ? "on" : "off")})");
                    return lines;
                case CheckBox box:
                    // A CheckBox gets no target, so unlike on a phone it cannot be tapped here.
                    lines.Add(box.IsChecked ? "[x]" : "[ ]");
                    return lines;
                case Button button:
                    var text = !string.IsNullOrEmpty(button.Text) ? button.Text.Trim() : Source(button.ImageSource);
                    lines.Add($"[{Add(new Target { Text = text, Label = LabelOf(button), Tap = () => ((IButtonController)button).SendClicked() }).Number}] ({text}{(button.IsEnabled ? "" : ", disabled")})");
                    return lines;
                case ImageButton imageButton:
                    var icon = Source(imageButton.Source);
                    lines.Add($"[{Add(new Target { Text = icon, Tap = () => ((IButtonController)imageButton).SendClicked() }).Number}] ({icon})");
                    return lines;
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text))
                        lines.AddRange(label.Text.Split('\n'));
                    break;
                case Image image:
                    if (!string.IsNullOrEmpty(Source(image.Source)))
                        lines.Add("<" + Source(image.Source) + ">");
                    break;
                case CachedImage cached:
                    if (!string.IsNullOrEmpty(Source(cached.Source)))
                        lines.Add("<" + Source(cached.Source) + ">");
                    break;
                case ScrollView scroll:
                    lines.AddRange(Draw(scroll.Content));
                    break;
                case ContentView content:
                    lines.AddRange(Draw(content.Content));
                    break;
                case ContentPage page:
                    lines.AddRange(Draw(page.Content));
                    break;
                case Grid grid:
                    foreach (var row in grid.Children.GroupBy(Grid.GetRow).OrderBy(g => g.Key))
                        lines.Add(Flat(row.OrderBy(Grid.GetColumn).SelectMany(Draw)));
                    break;
                case StackLayout stack when stack.Orientation == StackOrientation.Horizontal:
                    var flat = Flat(stack.Children.SelectMany(Draw));
                    if (flat != "")
                        lines.Add(flat);
                    break;
                case Layout<View> layout:
                    foreach (var child in layout.Children)
                        lines.AddRange(Draw(child));
                    break;
            }

            // Only the first TapGestureRecognizer is used, and NumberOfTapsRequired is ignored:
            // one tap command fires it.
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null && lines.Count > 0)
            {
                var target = Add(new Target { Text = Flat(lines), Tap = () => tap.SendTapped((View)element) });
                lines[0] = $"[{target.Number}] {lines[0]}";
            }
            else if (tap != null)
            {
                lines.Add($"[{Add(new Target { Text = element.GetType().Name, Tap = () => tap.SendTapped((View)element) }).Number}]");
            }
            return lines;
        }

        /// <summary>The text of the nearest label before an input in the same layout.</summary>
        static string LabelOf(View input)
        {
            if (!(input.Parent is Layout<View> parent))
                return "";
            var before = parent.Children.TakeWhile(c => c != input).Reverse();
            return before.OfType<Label>().FirstOrDefault()?.Text ?? "";
        }
    }
}
