/*
 * Shows one shop entry as a row in a Xamarin.Forms ListView. The left column holds a bold title
 * over a gray detail line, and the right column holds an icon, an accent-colored value and a gray
 * detail line. The values live in the bindable properties but are copied into the labels only in
 * OnBindingContextChanged. Setting a property alone, for example through a binding that fires
 * after the context change, does not refresh the labels. When a ListView is passed in, delete and
 * edit context actions take their commands from that list's binding context and pass the cell's
 * own item as the parameter.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace ShopManager
{
    class ShopCell : ViewCell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ShopCell), "");
        /// <summary>
        /// The default color comes from Settings.colorText when the class is first initialized, so
        /// a later change to that setting does not alter this default.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ShopCell), Color.FromHex(Settings.colorText));
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(ShopCell), "");
        public static readonly BindableProperty RightProperty = BindableProperty.Create(nameof(Right), typeof(string), typeof(ShopCell), "");
        public static readonly BindableProperty RightDetailProperty = BindableProperty.Create(nameof(RightDetail), typeof(string), typeof(ShopCell), "");
        /// <summary>
        /// Only the value 10 has a visible effect: it selects the event icon in
        /// OnBindingContextChanged.
        /// </summary>
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(int), typeof(ShopCell), 0);

        /// <summary>
        /// These views are kept as fields so that OnBindingContextChanged can write values into
        /// them after the constructor has built the layout.
        /// </summary>
        Label textLabel;
        Label detailLabel;
        Label rightLabel;
        Label rightDetailLabel;
        CachedImage typeIcon;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public string Detail
        {
            get { return (string)GetValue(DetailProperty); }
            set { SetValue(DetailProperty, value); }
        }

        public string Right
        {
            get { return (string)GetValue(RightProperty); }
            set { SetValue(RightProperty, value); }
        }

        public string RightDetail
        {
            get { return (string)GetValue(RightDetailProperty); }
            set { SetValue(RightDetailProperty, value); }
        }

        public int Type
        {
            get { return (int)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        /// <summary>
        /// The list is used only as the binding source for the context-menu commands; with null the
        /// cell shows no context actions.
        /// </summary>
        public ShopCell(ListView list)
        {
            // EnableSolidColor fills the icon's visible pixels with the text color, so the icon
            // matches the title color.
            var tintTransformation = new TintTransformation { HexColor = Settings.colorText, EnableSolidColor = true };

            StackLayout shopLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 10, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout values = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout rightColumn = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // The title truncates at the tail instead of wrapping, and MinimumWidthRequest keeps
            // it at least 170 units wide when the row is short of space.
            textLabel = new Label
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorText),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                MinimumWidthRequest = 170,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            detailLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex(Settings.colorGray),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Unlike the other labels, this one wraps words, so a long value makes the right
            // column taller instead of being cut.
            rightLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Settings.colorAccent),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                MinimumWidthRequest = 150
            };

            rightDetailLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex(Settings.colorGray),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                MinimumWidthRequest = 150
            };

            typeIcon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 25,
                WidthRequest = 25,
            };
            // The tint is added before any Source is set, so it applies to every image this cell
            // loads later.
            typeIcon.Transformations.Add(tintTransformation);

            values.Children.Add(textLabel);
            values.Children.Add(detailLabel);
            rightColumn.Children.Add(typeIcon);
            rightColumn.Children.Add(rightLabel);
            rightColumn.Children.Add(rightDetailLabel);
            shopLayout.Children.Add(values);
            shopLayout.Children.Add(rightColumn);

            MenuItem deleteAction = new MenuItem
            {
                Text = L10nExtension.L10n("Löschen", ""),
                IsDestructive = true,
            };
            MenuItem editAction = new MenuItem
            {
                Text = L10nExtension.L10n("Bearbeiten", ""),
            };

            if (list != null)
            {
                // The path starts at the list, not at the cell, so the command is looked up on the
                // list's binding context rather than on the shop item shown in the row.
                deleteAction.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.DeleteShopCommand", source: list));
                // The path "." binds the parameter to the cell's own BindingContext, so the
                // command receives the item of the row that was swiped or long-pressed.
                deleteAction.SetBinding(MenuItem.CommandParameterProperty, ".");

                editAction.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.EditShopCommand", source: list));
                editAction.SetBinding(MenuItem.CommandParameterProperty, ".");

                ContextActions.Add(deleteAction);
                ContextActions.Add(editAction);
            }

            View = shopLayout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // When the context becomes null the labels are left unchanged, and they keep the
            // previous item's values until a new context arrives.
            if (BindingContext != null)
            {
                textLabel.Text = Text;
                textLabel.TextColor = TextColor;
                detailLabel.Text = Detail;
                rightLabel.Text = Right;
                rightDetailLabel.Text = RightDetail;
                // With Type 10 the source is the "icon_event" image. Any other value, such as the
                // default 0, sets an empty source string.
                typeIcon.Source = Type == 10 ? "icon_event" : "";
            }
        }
    }
}
