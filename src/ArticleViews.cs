/*
 * Builds two row templates for Xamarin.Forms lists. The article row shows a thumbnail, a name, a
 * number and two right-aligned totals; the customer row shows a name, a number and one
 * right-aligned total. Each constructor creates its views once and binds them by property name to
 * the item the list sets as the cell's binding context, so a reused row shows new data without
 * being rebuilt. Sizes, padding and font sizes switch between the tablet values and the phone
 * values, which apply to every non-tablet idiom. The shop passed in supplies the currency symbol
 * that is appended to the totals.
 */
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;

namespace ShopManager
{
    class ArticlesViewCell : ViewCell
    {
        // Text Labels
        Label textLabel;
        Label detailLabel;
        Label rightLabel;
        Label rightDetailLabel;

        // Images
        CachedImage image;
        /// <summary>
        /// Only read while the constructor runs, to get the currency symbol for the total label.
        /// </summary>
        ShopConfig _shop;


        /// <summary>
        /// The shop must not be null, because its CurrencySymbol is read while the total binding is
        /// built.
        /// </summary>
        public ArticlesViewCell(ShopConfig shop)

        {
            this._shop = shop;

            StackLayout cellWrapper;      // Whole cell
            StackLayout horizontalLayout; // Image
            StackLayout verticalLayoutLeft;  // Labels for row
            StackLayout verticalLayoutRight;  // Labels for row


            // The horizontal row gets three columns in the order they are added at the end: the
            // image column, the left labels and then the right labels.
            cellWrapper = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            // Although its name says horizontal, this stack is vertical and holds only the image.
            // Start keeps it at the top-left instead of stretching with the row.
            horizontalLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };

            // The left column expands into spare width, which pushes the right column to the row's
            // end.
            verticalLayoutLeft = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
            verticalLayoutRight = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.End };

            // Bind Image into cell
            image = new CachedImage
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = Device.Idiom == TargetIdiom.Tablet ? Settings.ImageSizeTablet : Settings.ImageSizePhone,
                HeightRequest = Device.Idiom == TargetIdiom.Tablet ? Settings.ImageSizeTablet : Settings.ImageSizePhone,
                Margin = new Thickness(0, 0, 3, 0),
                Aspect = Aspect.AspectFill,
                CacheDuration = TimeSpan.FromDays(7),
                RetryCount = 3,
                RetryDelay = 250,
                LoadingPlaceholder = "icon_loading",
                ErrorPlaceholder = "icon_error",
            };
            // Source follows the item's Image property. The icon_loading placeholder shows while
            // the image loads, and the icon_error placeholder shows once three retries 250 ms
            // apart have failed. Loaded images stay cached for seven days.
            image.SetBinding(CachedImage.SourceProperty, "Image");

            // Bind Content
            textLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.None,
                TextColor = Color.FromHex(Settings.colorText),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                MinimumWidthRequest = 170,
            };
            textLabel.SetBinding(Label.TextProperty, "ArticleName");

            detailLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
                TextColor = Color.FromHex(Settings.colorGray),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            detailLabel.SetBinding(Label.TextProperty, "ArticleNumber");


            rightLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                TextColor = Color.FromHex(Settings.colorAccent),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                MinimumWidthRequest = 150,
            };

            // The symbol is joined into the format string once, so a later change to the shop's
            // symbol does not reach cells that already exist. N0 only affects numeric values: in
            // an en-US culture, 1234.5 becomes "1,235" followed by a space and the symbol. A
            // string value is shown unchanged, with the symbol appended.
            rightLabel.SetBinding(Label.TextProperty, new Binding("TotalAmountFormatted", stringFormat: "{0:N0} " + _shop.CurrencySymbol));


            rightDetailLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
                TextColor = Color.FromHex(Settings.colorGray),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                MinimumWidthRequest = 150,
            };
            // This binding has no format string, so the value is shown exactly as the item
            // supplies it.
            rightDetailLabel.SetBinding(Label.TextProperty, new Binding("TotalCountFormatted"));


            horizontalLayout.Children.Add(image);
            verticalLayoutLeft.Children.Add(textLabel);
            verticalLayoutLeft.Children.Add(detailLabel);

            verticalLayoutRight.Children.Add(rightLabel);
            verticalLayoutRight.Children.Add(rightDetailLabel);

            cellWrapper.Children.Add(horizontalLayout);
            cellWrapper.Children.Add(verticalLayoutLeft);
            cellWrapper.Children.Add(verticalLayoutRight);

            // View is assigned after the whole tree is assembled, and this makes the row the
            // cell's visible content.
            View = cellWrapper;
        }
    }


    /// <summary>
    /// Follows the same build-and-bind pattern as the article row, but has no image column and only
    /// one right-hand total.
    /// </summary>
    class CustomerViewCell : ViewCell
    {
        // Text Labels
        Label textLabel;
        Label detailLabel;
        Label rightLabel;
        ShopConfig _shop;

        public CustomerViewCell(ShopConfig shop)

        {
            this._shop = shop;

            StackLayout cellWrapper;      // Whole cell
            StackLayout verticalLayout;  // Labels for row
            StackLayout verticalLayoutRight;  // Labels for row


            cellWrapper = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The left stack fills the spare width, which keeps the total column at the right
            // edge.
            verticalLayout = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
            verticalLayoutRight = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.End };

            // Bind Content
            textLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorText),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                MinimumWidthRequest = 170,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            textLabel.SetBinding(Label.TextProperty, "Name");

            detailLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
                TextColor = Color.FromHex(Settings.colorText),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            detailLabel.SetBinding(Label.TextProperty, "NumberFormatted");


            rightLabel = new Label
            {
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                TextColor = Color.FromHex(Settings.colorAccent),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                MinimumWidthRequest = 150,
            };

            // Formatted in the same way as the article total, so the same rules for numbers and
            // strings apply.
            rightLabel.SetBinding(Label.TextProperty, new Binding("TotalFormatted", stringFormat: "{0:N0} " + _shop.CurrencySymbol));

            verticalLayout.Children.Add(textLabel);
            verticalLayout.Children.Add(detailLabel);

            // Customer rows have only one right-hand label, so this column holds a single line.
            verticalLayoutRight.Children.Add(rightLabel);

            cellWrapper.Children.Add(verticalLayout);
            cellWrapper.Children.Add(verticalLayoutRight);

            View = cellWrapper;
        }
    }
}
