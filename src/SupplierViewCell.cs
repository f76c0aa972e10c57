/*
 * Builds a supplier row for a list: the supplier name above the order count on the left, and the
 * total with the shop's currency symbol on the right. Padding and font sizes come from Settings.
 * Tablet or phone values are picked by device idiom once, when the cell is constructed.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace ShopManager
{
	// https://help.syncfusion.com/xamarin/listview/itemtemplate
	internal class SupplierViewCell : ViewCell
	{
		Label textLabel;
		Label detailLabel;
		Label rightLabel;
		/// <summary>
		/// Kept for its CurrencySymbol, which is read only in the constructor, so a later change to
		/// the symbol does not reach cells that already exist.
		/// </summary>
		ShopConfig _shop;
		/// <summary>
		/// Returns view cell for item in list.
		/// </summary>
		public SupplierViewCell(ShopConfig shop)
		{
			this._shop = shop;
			// Tablet devices get Settings.PaddingTablet; every other idiom, including desktop,
			// falls back to the phone padding.
			StackLayout container = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = (Device.Idiom == TargetIdiom.Tablet) ? Settings.PaddingTablet : Settings.PaddingPhone, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
			StackLayout badgeContainer = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.Start };
			StackLayout textContainer = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
			StackLayout rightContainer = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.End };
			
			// TailTruncation keeps long supplier names on one line and cuts them off at the end;
			// the total on the right wraps instead.
			this.textLabel = new Label() { FontSize = (Device.Idiom == TargetIdiom.Tablet) ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig , FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex(Settings.colorText), HorizontalOptions = LayoutOptions.StartAndExpand, MinimumWidthRequest=170, LineBreakMode= LineBreakMode.TailTruncation };
			this.textLabel.SetBinding(Label.TextProperty, new Binding("SupplierName"));

			this.detailLabel = new Label() { FontSize = (Device.Idiom == TargetIdiom.Tablet) ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall, TextColor = Color.FromHex(Settings.colorText), HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
			this.detailLabel.SetBinding(Label.TextProperty, new Binding("OrdersFormatted"));

			this.rightLabel = new Label() { FontSize = (Device.Idiom == TargetIdiom.Tablet) ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex(Settings.colorAccent), HorizontalOptions = LayoutOptions.EndAndExpand, LineBreakMode = LineBreakMode.WordWrap, MinimumWidthRequest = 150 };
			// The symbol is joined into the format string at construction. With Total 12345.6 and
			// symbol €, TotalFormatted yields "12,346" in en-US and the label shows "12,346 €".
			this.rightLabel.SetBinding(Label.TextProperty, new Binding("TotalFormatted", stringFormat: "{0:N0} " + _shop.CurrencySymbol ));

			// Name and order count stack in the left column, which expands to fill the width, so
			// the total is pushed to the right edge.
			textContainer.Children.Add(textLabel);
			textContainer.Children.Add(detailLabel);
			rightContainer.Children.Add(rightLabel);
			container.Children.Add(textContainer);
			container.Children.Add(rightContainer);
			this.View = container;
		}
	}
}
