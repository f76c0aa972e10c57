/*
 * Builds a list row that shows an optional image, a bold title with a gray detail line and two
 * colored badge labels, and a right-hand column with two labels. The constructor builds the layout
 * tree once. Sizes and padding are picked for tablet or phone at that point. Values arrive through
 * bindable string properties but reach the views only when the binding context changes, in
 * OnBindingContextChanged.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace ShopManager
{
	class EventViewCell : ViewCell
	{
		/// <summary>
		/// The label fields are kept so OnBindingContextChanged can write the current property
		/// values into them after the layout is built.
		/// </summary>
		Label textLabel;
		Label detailLabel;
		Label rightLabel;
		Label rightDetailLabel;
		Label add1Label, add2Label, add3Label;
		CachedImage image;

		/// <summary>
		/// This holds a string source for the CachedImage. When it is null or empty, the image is
		/// hidden instead of showing a placeholder.
		/// </summary>
		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
			"ImageSource", typeof(string), typeof(EventViewCell), null);

		/// <summary>
		/// None of these properties has a property-changed callback. Setting one later does not
		/// update its label until the binding context changes again.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create(
			propertyName: "Text",
			returnType: typeof(string),
			declaringType: typeof(EventViewCell),
			defaultValue: default(string));

		public static readonly BindableProperty DetailProperty = BindableProperty.Create(
			propertyName: "Detail",
			returnType: typeof(string),
			declaringType: typeof(EventViewCell),
			defaultValue: default(string));

		public static readonly BindableProperty RightProperty = BindableProperty.Create(
			propertyName: "Right",
			returnType: typeof(string),
			declaringType: typeof(EventViewCell),
			defaultValue: default(string));

		public static readonly BindableProperty RightDetailProperty = BindableProperty.Create(
			propertyName: "RightDetail",
			returnType: typeof(string),
			declaringType: typeof(EventViewCell),
			defaultValue: default(string));

		public static readonly BindableProperty Add1Property = BindableProperty.Create(
			propertyName: "Add1",
			returnType: typeof(string),
			declaringType: typeof(EventViewCell),
			defaultValue: default(string));

		public static readonly BindableProperty Add2Property = BindableProperty.Create(
			propertyName: "Add2",
			returnType: typeof(string),
			declaringType: typeof(EventViewCell),
			defaultValue: default(string));

		/// <summary>
		/// The CLR wrappers only forward to the bindable property store.
		/// </summary>
		public string ImageSource
		{
			set { SetValue(ImageSourceProperty, value); }
			get { return (string)GetValue(ImageSourceProperty); }
		}

		public string Text
		{
			set { SetValue(TextProperty, value); }
			get { return (string)GetValue(TextProperty); }
		}

		public string Detail
		{
			set { SetValue(DetailProperty, value); }
			get { return (string)GetValue(DetailProperty); }
		}

		public string Right
		{
			set { SetValue(RightProperty, value); }
			get { return (string)GetValue(RightProperty); }
		}

		public string RightDetail
		{
			set { SetValue(RightDetailProperty, value); }
			get { return (string)GetValue(RightDetailProperty); }
		}

		public string Add1
		{
			set { SetValue(Add1Property, value); }
			get { return (string)GetValue(Add1Property); }
		}

		public string Add2
		{
			set { SetValue(Add2Property, value); }
			get { return (string)GetValue(Add2Property); }
		}

		public EventViewCell(ListView list)
		{
			// Padding is chosen from Settings by device idiom once, when the cell is built, so it
			// does not follow later changes to Settings.
			var mainLayoutSL = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Padding = Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone
			};

			var imageSL = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start
			};

			var textSL = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var rightSL = new StackLayout()
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.End
			};

			// The image asks for a 50 by 50 box. Because DownsampleUseDipUnits is false,
			// downsampling works in pixels. A load is cached for seven days and retried up to
			// three times, 250 ms apart, before the error placeholder shows.
			image = new CachedImage
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				WidthRequest = 50,
				HeightRequest = 50,
				Aspect = Aspect.AspectFit,
				DownsampleToViewSize = true,
				DownsampleUseDipUnits = false,
				CacheDuration = TimeSpan.FromDays(7),
				RetryCount = 3,
				RetryDelay = 250,
				LoadingPlaceholder = "icon_loading",
				ErrorPlaceholder = "icon_error",
			};

			// The title stays on one line and is cut at the tail. MinimumWidthRequest 170 lets the
			// layout keep it at least that wide when space is tight.
			textLabel = new Label
			{
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex(Settings.colorText),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				MinimumWidthRequest = 170,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			detailLabel = new Label
			{
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				TextColor = Color.FromHex(Settings.colorGray),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			// Unlike the title, the right-hand label word-wraps, so a long value takes more lines
			// instead of being cut off.
			rightLabel = new Label
			{
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex(Settings.colorAccent),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				LineBreakMode = LineBreakMode.WordWrap,
				MinimumWidthRequest = 150
			};

			rightDetailLabel = new Label
			{
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				TextColor = Color.FromHex(Settings.colorGray),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				MinimumWidthRequest = 150
			};

			// The two badge labels get colored backgrounds. Start alignment makes each one only as
			// wide as its text.
			add1Label = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				BackgroundColor = Color.FromHex(Settings.colorPrimary),
				TextColor = Color.FromHex(Settings.colorTextInverse)
			};

			add2Label = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall,
				BackgroundColor = Color.FromHex(Settings.colorAccent),
				TextColor = Color.FromHex(Settings.colorTextInverse)
			};

			// This horizontal stack puts the two badges side by side below the detail line.
			var add12sl = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			add12sl.Children.Add(add1Label);
			add12sl.Children.Add(add2Label);

			imageSL.Children.Add(image);

			textSL.Children.Add(textLabel);
			textSL.Children.Add(detailLabel);
			textSL.Children.Add(add12sl);

			rightSL.Children.Add(rightLabel);
			rightSL.Children.Add(rightDetailLabel);

			// Order matters here: image on the left, then the text column, which fills the free
			// width, then the right column at the end.
			mainLayoutSL.Children.Add(imageSL);
			mainLayoutSL.Children.Add(textSL);
			mainLayoutSL.Children.Add(rightSL);

			View = mainLayoutSL;
		}

		protected override void OnBindingContextChanged()
		{
			// The base call runs first so the framework's own binding-context handling finishes
			// before the properties are read below.
			base.OnBindingContextChanged();

			// When the context becomes null, the views are left as they are and keep their
			// previous values.
			if (BindingContext != null)
			{
				// For example, an ImageSource of "" gives IsVisible false, and the empty string is
				// still assigned as the source on the next line.
				image.IsVisible = !string.IsNullOrEmpty(ImageSource);
				image.Source = ImageSource;
				textLabel.Text = Text;
				detailLabel.Text = Detail;
				rightLabel.Text = Right;
				rightDetailLabel.Text = RightDetail;
				add1Label.Text = Add1;
				add2Label.Text = Add2;
			}
		}
	}
}
