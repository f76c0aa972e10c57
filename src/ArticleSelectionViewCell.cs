/*
 * Builds a selectable list row for an article: a 45-unit image on the left, name and article
 * number in the middle, quantity and store location on the right, and a selection icon at the far
 * end, all filled by bindings against the row's item.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using System;

namespace ShopManager
{
	class ArticleSelectionViewCell : ViewCell
	{ 
		Label textLabel;
		Label numberLabel;
		Label detailLabel;
		Label rightLabel;
		Label rightDetailLabel;
		CachedImage image;
        Image selectionImage;

		public ArticleSelectionViewCell(SfListView list)
		{           
			StackLayout cellWrapper = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(10, 10, 10, 10),
				Spacing = 10,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			StackLayout left = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(0, 2, 0, 0)
			};
			StackLayout center = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			StackLayout right = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
			};

			// Images are cached for seven days, and a failed load is retried three times 250 ms
			// apart before the error placeholder shows; with DownsampleUseDipUnits off,
			// downsampling reads the view size as pixels.
			image = new CachedImage
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 45,
				HeightRequest = 45,              
				Aspect = Aspect.AspectFill,
				DownsampleToViewSize = true,
				DownsampleUseDipUnits = false,
				CacheDuration = TimeSpan.FromDays(7),
				RetryCount = 3,
				RetryDelay = 250,
				LoadingPlaceholder = "icon_loading",            
				ErrorPlaceholder = "icon_error"
			};
			image.SetBinding(CachedImage.SourceProperty, new Binding("Image"));

			// Colours come from hex strings in Settings and are read once here, so a later change
			// to those settings does not restyle rows already built.
			textLabel = new Label
			{
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex(Settings.colorText),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				MinimumWidthRequest = 170,
				LineBreakMode = LineBreakMode.WordWrap
			};
			// The name wraps across lines instead of truncating, so a long name makes the row
			// taller.
			textLabel.SetBinding(Label.TextProperty, new Binding("ArticleName"));

			numberLabel = new Label
			{
                FontSize = 12,
                TextColor = Color.FromHex(Settings.colorGray),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                MinimumWidthRequest = 150
			};
			numberLabel.SetBinding(Label.TextProperty, new Binding("ArticleNumber"));

			rightLabel = new Label
			{
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex(Settings.colorAccent),
				HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 175
			};
			// Quantity is bound with no string format, so it shows the item's value in its default
			// text form.
			rightLabel.SetBinding(Label.TextProperty, new Binding("Quantity"));

            rightDetailLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex(Settings.colorAccent),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                MinimumWidthRequest = 150
            };
            rightDetailLabel.SetBinding(Label.TextProperty, new Binding("StoreLocation"));

            selectionImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25,
                Aspect = Aspect.AspectFit
            };
            // The item supplies this icon through its SelectionImage value, so the cell itself
            // keeps no selection state.
            selectionImage.SetBinding(Image.SourceProperty, "SelectionImage");

			// The order of the Add calls sets the left-to-right order of the columns and the
			// top-to-bottom order within each column.
			center.Children.Add(textLabel);
			center.Children.Add(numberLabel);
			right.Children.Add(rightLabel);
            right.Children.Add(rightDetailLabel);
			left.Children.Add(image);
			cellWrapper.Children.Add(left);
			cellWrapper.Children.Add(center);
			cellWrapper.Children.Add(right);
            cellWrapper.Children.Add(selectionImage);

			// Only the assembled wrapper becomes the cell's view, and nothing in this class reads
			// the label fields again after construction.
			View = cellWrapper;
		}

	}
}
