/*
 * Android implementations of the shared locale interface: they report the device locale in .NET
 * culture form, name the resource root, send widget settings as a broadcast limited to this app,
 * and map the system night mode to the app theme.
 */
using System;
using ShopManager;
using Android.Content;
using Android.App;

using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Android.Content.Res;

[assembly: Dependency(typeof(ShopManager.Android.Locale_Android))]
namespace ShopManager.Android
{
	public class Locale_Android : ILocale
	{
		public string GetCurrent()
		{
			var androidLocale = Java.Util.Locale.Default;
			string netLanguage = androidLocale.ToString().Replace("_", "-"); // turns pt_BR into pt-BR

			return netLanguage;
		}

		public string GetResourceRootPath()
		{
			return "ShopManager.Droid.Resx.AppResources";
		}

		public void SetBadge(int value)
		{
		
		}

        public void NotifyWidget(string ShopHost, string ApiKey, string ShopId, string CurrencySymbol)
        {
            Intent toast = new Intent("de.quadato.ShopManagerService");
            toast.PutExtra("ShopHost", ShopHost);
            toast.PutExtra("ApiKey", ApiKey);
            toast.PutExtra("ShopId", ShopId);
            toast.PutExtra("CurrencySymbol", CurrencySymbol);
            // Limiting the broadcast to this app's own package keeps the shop host and API key
            // extras from reaching receivers in other apps.
            toast.SetPackage(global::Android.App.Application.Context.PackageName);
            global::Android.App.Application.Context.SendBroadcast(toast);
        }

		public Task<Theme> GetOperatingSystemTheme()
        {
			if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Froyo)
			{
				var mode = Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & UiMode.NightMask;
				switch (mode)
				{
					case UiMode.NightNo: return Task.FromResult(Theme.Light);
					case UiMode.NightYes: return Task.FromResult(Theme.Dark);
				}
				// Any masked night value other than the two handled, such as undefined, ends here
				// in an exception instead of a theme.
				throw new NotSupportedException($"UiMode {mode} not supported");
			}
			return Task.FromResult(Theme.Light);
		}
	}    
}
