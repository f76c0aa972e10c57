/*
 * Builds one row of an SfListView with a small image on the left, a bold title in the middle and
 * two right-aligned text lines. The values come from four string bindable properties. The
 * constructor only builds the view tree, and OnBindingContextChanged copies the property values
 * into the image and labels whenever a non-null binding context arrives. The row is a horizontal
 * stack holding three vertical stacks: image, title, then the right-hand pair.
 */
using System;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace ShopManager
{
	class ArticleViewCell : ViewCell
    {
		/// <summary>
		/// None of these properties has a default value or a change callback, so setting one only
		/// stores the value; the child views read it in OnBindingContextChanged.
		/// </summary>
		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create ("ImageSource", typeof (string), typeof (ArticleViewCell));
		public static readonly BindableProperty TextProperty        = BindableProperty.Create ("Text", typeof (string), typeof (ArticleViewCell));
		public static readonly BindableProperty RightProperty       = BindableProperty.Create ("Right", typeof (string), typeof (ArticleViewCell));
		public static readonly BindableProperty RightDetailProperty = BindableProperty.Create ("RightDetail", typeof (string), typeof (ArticleViewCell));


		public string ImageSource {
			get { return (string)GetValue (ImageSourceProperty); }
			set { SetValue (ImageSourceProperty, value); }
		}


		public string Text {
			get { return (string)GetValue (TextProperty); }
			set { SetValue (TextProperty, value); }
		}

        public string Right
        {
			get { return (string)GetValue (RightProperty); }
			set { SetValue (RightProperty, value); }
		}
		
        public string RightDetail
        {
			get { return (string)GetValue (RightDetailProperty); }
			set { SetValue (RightDetailProperty, value); }
		}


        /// <summary>
        /// The child views are kept in fields so OnBindingContextChanged can write into them after
        /// the constructor has built the layout.
        /// </summary>
        Label    textLabel;
		Label    detailLabel;
		Label    rightLabel;
		Label    rightDetailLabel;
		CachedImage image;


		public ArticleViewCell(SfListView list)
		{
			var cellLayout = new StackLayout {
				Orientation             = StackOrientation.Horizontal,
				HorizontalOptions       = LayoutOptions.FillAndExpand,
				VerticalOptions         = LayoutOptions.FillAndExpand,
				Padding                 = new Thickness (10, 10, 10, 10)
			};

        // artikel
			var cellLayoutContent = new StackLayout {
				Orientation             = StackOrientation.Vertical,
				HorizontalOptions       = LayoutOptions.Start,
				VerticalOptions         = LayoutOptions.Start,
				Padding                 = new Thickness (0, 2, 0, 0)
			};

			// FillAndExpand lets the title column take the width left between the fixed-size image
			// and the end-aligned right column.
			var titleLayout = new StackLayout {
				Orientation             = StackOrientation.Vertical,
				HorizontalOptions       = LayoutOptions.FillAndExpand,
			};

			// The image is requested at 45 by 45 and cropped with AspectFill. With
			// DownsampleUseDipUnits off, it is downsampled to those sizes as pixels. A failed load
			// is retried three times, 250 ms apart, and the loading and error placeholders cover
			// the wait and the final failure.
			image = new CachedImage
            {
				HorizontalOptions       = LayoutOptions.FillAndExpand,
                VerticalOptions         = LayoutOptions.FillAndExpand,
                WidthRequest		    = 45,
				HeightRequest           = 45,
				Aspect                  = Aspect.AspectFill,
				DownsampleToViewSize    = true,
				DownsampleUseDipUnits   = false,
				CacheDuration           = TimeSpan.FromDays(7),
				RetryCount              = 3, 
				RetryDelay              = 250, 
				LoadingPlaceholder      = "icon_loading",
				ErrorPlaceholder        = "icon_error",
			};

			// WordWrap together with a 170 minimum width lets a long title wrap onto more lines
			// instead of being cut off.
			textLabel = new Label
			                      {
									  FontSize              = 14,
									  FontAttributes        = FontAttributes.Bold,
				                      TextColor             = Color.FromHex (Settings.colorText),
									  HorizontalOptions     = LayoutOptions.FillAndExpand,
									  VerticalOptions       = LayoutOptions.FillAndExpand,
				                      MinimumWidthRequest   = 170 ,
									  LineBreakMode		    = LineBreakMode.WordWrap
			};

			rightLabel = new Label 
			{
			    FontSize			  = 14,
                FontAttributes        = FontAttributes.Bold,
                TextColor             = Color.FromHex (Settings.colorAccent),
                HorizontalOptions     = LayoutOptions.EndAndExpand,
					LineBreakMode         = LineBreakMode.WordWrap,
                MinimumWidthRequest   = 150,
			};

			rightDetailLabel = new Label 
			                                     {
				                    FontSize            = 12,
				                    TextColor           = Color.FromHex (Settings.colorGray),
				                    HorizontalOptions   = LayoutOptions.EndAndExpand,
				                    MinimumWidthRequest = 150,
			                                     };
			
		    cellLayoutContent.Children.Add(image);
			titleLayout.Children.Add(textLabel);

		    // End alignment keeps the price-style pair against the right edge however short the
		    // title is.
		    var rightLayout = new StackLayout
		    {
				Orientation             = StackOrientation.Vertical,
				HorizontalOptions       = LayoutOptions.End,
			};

			rightLayout.Children.Add(rightLabel);
			rightLayout.Children.Add(rightDetailLabel);
		    
            cellLayout.Children.Add(cellLayoutContent);
            cellLayout.Children.Add(titleLayout);
	        cellLayout.Children.Add(rightLayout);

            // View is assigned once here, so the same tree is reused for every item the cell is
            // bound to.
            View = cellLayout;
		}


		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged ();

            // When the context becomes null, the views keep their previous values. The values are
            // read only here, so setting Text later without a new binding context leaves the label
            // unchanged.
            if (BindingContext != null)
            {
                // The string is turned into an image source by the implicit conversion from string
                // that Xamarin.Forms provides.
                image.Source          = ImageSource;
                textLabel.Text        = Text;
                rightLabel.Text       = Right;
                rightDetailLabel.Text = RightDetail;
            }
        }
	}
}
