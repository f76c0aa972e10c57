/*
 * Builds an article row for a list in code: a 45-unit thumbnail on the left, name above article
 * number in the middle, and price above quantity on the right. The constructor creates nested
 * horizontal and vertical stacks and styles each label with hex colours read from Settings. It
 * then binds each control by property name to the row's binding context (Image, ArticleName,
 * ArticleNumber, PriceFormatted, QuantityFormatted). Because of this, one cell template serves any
 * item that exposes those names.
 */
using System;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace ShopManager
{
	// https://help.syncfusion.com/xamarin/listview/itemtemplate
	internal class SfArticleViewCell : ViewCell
	{
		Label textLabel;
		Label detailLabel;
		Label rightLabel;
		Label rightDetailLabel;
		CachedImage image;

		/// <summary>
		/// Returns view cell for item in list.
		/// </summary>
		public SfArticleViewCell()
		{
			// Row container with three columns; FillAndExpand on the middle column lets it take
			// the leftover width, while the right column sits at the end.
			StackLayout container = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10d, 10d, 10d, 10d), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
			// Wraps the thumbnail and moves it 2 units down from the row's top edge.
			StackLayout outerContainer = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Padding = new Thickness(0d, 2d, 0d, 0d) };
			StackLayout innerContainer = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
			StackLayout rightContainer = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.End };

			// Loaded images stay cached for 7 days. A failed load is retried up to 3 times, 250 ms
			// apart; the loading placeholder shows meanwhile and the error placeholder shows if
			// every attempt fails.
			image = new CachedImage() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, WidthRequest = 45, HeightRequest = 45, Aspect = Aspect.AspectFill, CacheDuration = TimeSpan.FromDays(7), RetryCount = 3, RetryDelay = 250, LoadingPlaceholder = "icon_loading", ErrorPlaceholder= "icon_error" };
			textLabel = new Label() { FontSize = 17, FontAttributes = FontAttributes.None, TextColor = Color.FromHex(Settings.colorText), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, MinimumWidthRequest=170, LineBreakMode= LineBreakMode.WordWrap };
			detailLabel = new Label() { FontSize = 13, TextColor = Color.FromHex(Settings.colorGray), HorizontalOptions = LayoutOptions.StartAndExpand, MinimumWidthRequest = 150 };
			rightLabel = new Label() { FontSize = 17, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex(Settings.colorAccent), HorizontalOptions = LayoutOptions.EndAndExpand, LineBreakMode = LineBreakMode.WordWrap, MinimumWidthRequest = 150 };
			rightDetailLabel = new Label() { FontSize = 13, TextColor = Color.FromHex(Settings.colorGray), HorizontalOptions = LayoutOptions.EndAndExpand, MinimumWidthRequest = 150 };

			// Bindings name item properties as plain strings, so renaming a property on the item
			// type leaves the matching control empty without any compile error.
			this.image.SetBinding(CachedImage.SourceProperty, new Binding("Image"));
			this.textLabel.SetBinding(Label.TextProperty, new Binding("ArticleName"));
			this.detailLabel.SetBinding(Label.TextProperty, new Binding("ArticleNumber"));
			this.rightLabel.SetBinding(Label.TextProperty, new Binding("PriceFormatted"));
			this.rightDetailLabel.SetBinding(Label.TextProperty, new Binding("QuantityFormatted"));

			// Order of insertion fixes the left-to-right layout: image column first, then texts,
			// then the price column.
			outerContainer.Children.Add(image);
			innerContainer.Children.Add(textLabel);
			innerContainer.Children.Add(detailLabel);
			rightContainer.Children.Add(rightLabel);
			rightContainer.Children.Add(rightDetailLabel);
			container.Children.Add(outerContainer);
			container.Children.Add(innerContainer);
			container.Children.Add(rightContainer);
			this.View = container;
		}
	}
}
