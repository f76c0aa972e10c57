/*
 * Builds the list row used when editing articles, sizing image, fonts and padding by whether the
 * device is a tablet or a phone. Each row shows the name, the article number, the price with the
 * shop's currency symbol and the stock, each bound to the row's item.
 */
using System;
using FFImageLoading.Transformations;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ShopManager
{
	class ArticlesEditViewCell : ViewCell
	{ 
		Label textLabel;
		Label detailLabel;
		Label rightDetailLabel;
		Label rightLabel;
		CachedImage image;
		ShopConfig _shop;

		/// <summary>
		/// The shop must not be null, because its currency symbol is read while the price binding
		/// is built; the symbol is baked into the format, so a later change to it does not reach
		/// this cell.
		/// </summary>
		public ArticlesEditViewCell(ShopConfig shop)
		{
			_shop = shop;

			StackLayout cellWrapper = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			StackLayout left = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start
			};
			StackLayout center = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			StackLayout right = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.End
			};

			// Width and height use the same Settings value, so the image stays square and
			// AspectFill crops it to fill that square.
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
				ErrorPlaceholder = "icon_error"
			};
			image.SetBinding(CachedImage.SourceProperty, new Binding("Image"));

			textLabel = new Label
			{
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				FontAttributes = FontAttributes.None,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				MinimumWidthRequest = 170
			};
			textLabel.SetBinding(Label.TextProperty, new Binding("ArticleName"));
			// Text colour comes from the item rather than Settings, so each article can show its
			// own colour.
			textLabel.SetBinding(Label.TextColorProperty, new Binding("ArticleColor"));

			// The number line is cut with an ellipsis rather than wrapped, which keeps the row
			// height steady.
			detailLabel = new Label
			{
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				TextColor = Color.FromHex(Settings.colorGray),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			detailLabel.SetBinding(Label.TextProperty, new Binding("ArticleNumber"));

			rightLabel = new Label
			{
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex(Settings.colorAccent),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				MinimumWidthRequest = 150,
				LineBreakMode = LineBreakMode.WordWrap
			};
			// N0 affects only numeric values: a bound 1234.5 shows as "1,235" plus the symbol
			// under en-US formatting, while a string value appears unchanged before the symbol.
			rightLabel.SetBinding (Label.TextProperty, new Binding("PriceFormatted", stringFormat: "{0:N0} " + _shop.CurrencySymbol));

			rightDetailLabel = new Label
			{
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				TextColor = Color.FromHex(Settings.colorGray),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				MinimumWidthRequest = 150
			};
			rightDetailLabel.SetBinding(Label.TextProperty, new Binding("InStock"));

			// Three columns result: the image, then the name over the number, then the price over
			// the stock.
			center.Children.Add(textLabel);
			center.Children.Add(detailLabel);
			right.Children.Add(rightLabel);
			right.Children.Add(rightDetailLabel);
			left.Children.Add(image);
			cellWrapper.Children.Add(left);
			cellWrapper.Children.Add(center);
			cellWrapper.Children.Add(right);

			View = cellWrapper;
		}

	}
}
