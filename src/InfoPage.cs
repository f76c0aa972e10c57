/*
 * Imprint page that reads an HTML file embedded in the assembly and shows it in a WebView, with an
 * app version label beneath it.
 */
using System;
using System.IO;
using Xamarin.Forms;
using System.Reflection;

namespace ShopManager
{
	public class InfoPage : BaseContentPage
	{
		WebView _web;
        Label _lblVersion;

		public InfoPage()
		{
			Title = L10nExtension.L10n("Impressum", "");

			// The resource is looked up by prefix plus file name. The Android asset folder is the
			// base URL, so relative links and images in the HTML resolve against the app's assets.
			var resourcePrefix = "ShopManager.Droid.Resources.";
			var baseUrl = "file:///android_asset/";
			var assembly = typeof(InfoPage).GetTypeInfo().Assembly;
			Stream stream = assembly.GetManifestResourceStream(resourcePrefix + "imprint.html");
			var text = string.Empty;
			// The whole resource is read into a string before the page is built, and the using
			// block closes the reader and its stream.
			using (var reader = new System.IO.StreamReader(stream))
				text = reader.ReadToEnd();

			_web = new WebView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Source = new HtmlWebViewSource { Html = text, BaseUrl = baseUrl }
			};
            // End vertical placement and end text alignment keep this label at the bottom right,
            // under the WebView, which takes the remaining space.
            this._lblVersion = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Text = L10nExtension.L10n("App-Version", "")+": "+App.GetAppVersion(),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };
            Content = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 10, 10),
				Children = {
					this._web,
					this._lblVersion
				}
			};
		}
	}
}
