/*
 * Builds one list row for an order, with all text coming from data bindings on the row's
 * BindingContext, so the cell itself holds no order state. Customer name and date form the left
 * column and amount and order number the right column of the top line. Colored, bordered badges
 * below show payment status, delivery status when Api.IsShopware6 is true, and order status. Font
 * sizes and paddings switch between tablet and phone values from Settings, and colors are hex
 * strings from Settings parsed with Color.FromHex.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace ShopManager
{
    class OrderViewCell : ViewCell
    {
        /// <summary>
        /// These are kept as fields only while the layout is assembled; add3Label stays null unless
        /// the Shopware 6 branch creates it.
        /// </summary>
        Label textLabel, detailLabel, rightLabel, rightDetailLabel, add1Label, add2Label, add3Label;

        /// <summary>
        /// The layout is fixed at construction, so a later change of Api.IsShopware6 only affects
        /// cells created afterwards.
        /// </summary>
        public OrderViewCell()
        {
            textLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                MinimumWidthRequest = 170,
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorText),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Binding paths are strings resolved against whatever object becomes the
            // BindingContext; a misspelled or missing property leaves the label empty instead of
            // failing at compile time.
            textLabel.SetBinding(Label.TextProperty, "CustomerName");

            detailLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall),
                TextColor = Color.FromHex(Settings.colorGray),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Tail truncation cuts a long date text with an ellipsis instead of wrapping it onto
            // further lines.
            detailLabel.SetBinding(Label.TextProperty, "OrderDateFormatted");

            // The amount wraps instead of truncating, so a long formatted amount becomes extra
            // lines rather than being cut off. Its minimum width of 150 matches rightDetailLabel,
            // so the right column keeps that width.
            rightLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorAccent),
                LineBreakMode = LineBreakMode.WordWrap,
                MinimumWidthRequest = 150
            };
            rightLabel.SetBinding(Label.TextProperty, "OrderAmountFormatted");

            rightDetailLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall),
                TextColor = Color.FromHex(Settings.colorGray),
                MinimumWidthRequest = 150
            };
            rightDetailLabel.SetBinding(Label.TextProperty, "OrderNumberFormatted");

            // Badge labels use the small font minus one point, so a small size of 12 would give
            // 11. Each sits on the page background inside a Frame whose border color matches the
            // label's text color.
            add1Label = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall) - 1,
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                TextColor = Color.FromHex(Settings.colorPrimary)
            };
            // This is a nested path that reads Description from the PaymentStatus object; if
            // PaymentStatus is null the badge shows no text, but its frame border is still drawn.
            add1Label.SetBinding(Label.TextProperty, "PaymentStatus.Description");

            add2Label = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall) - 1,
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                TextColor = Color.FromHex(Settings.colorAccent)
            };
            add2Label.SetBinding(Label.TextProperty, "OrderStatus.Description");

            // Badges are added left to right as payment, then delivery (Shopware 6 only), then
            // order status, so the order status badge always ends the row.
            var statusLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // A CornerRadius of 0 and no shadow give a flat rectangular outline, and the Frame's
            // padding is the gap between the border and the text.
            statusLayout.Children.Add(new Frame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                BorderColor = Color.FromHex(Settings.colorPrimary),
                Padding = (Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall),
                CornerRadius = 0,
                HasShadow = false,
                Content = add1Label
            });

            // Delivery status is shown only for Shopware 6 shops; otherwise the row holds two
            // badges.
            if (Api.IsShopware6)
            {
                add3Label = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall) - 1,
                    BackgroundColor = Color.FromHex(Settings.colorBackground),
                    TextColor = Color.FromHex(Settings.colorAccentLight)
                };
                add3Label.SetBinding(Label.TextProperty, "DeliveryStatus.Description");

                statusLayout.Children.Add(new Frame
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.FromHex(Settings.colorBackground),
                    BorderColor = Color.FromHex(Settings.colorAccentLight),
                    Padding = (Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall),
                    CornerRadius = 0,
                    HasShadow = false,
                    Content = add3Label
                });
            }

            statusLayout.Children.Add(new Frame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                BorderColor = Color.FromHex(Settings.colorAccent),
                Padding = (Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall),
                CornerRadius = 0,
                HasShadow = false,
                Content = add2Label
            });

            // The root layout stacks a horizontal top row, made of a filling left column and an
            // end-aligned right column, above the badge row.
            View = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = (Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone),
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                Children = {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            new StackLayout
                            {
                                // FillAndExpand here, set against End on the right column, gives
                                // the left column all the width the right column does not take.
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Children = {
                                    textLabel,
                                    detailLabel
                                }
                            },
                            new StackLayout
                            {
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.End,
                                Children = {
                                    rightLabel,
                                    rightDetailLabel
                                }
                            },
                        }
                    },
                    statusLayout
                }
            };
        }
    }
}
