/*
 * Resolves a resource key to text for the locale reported by the platform ILocale service. It
 * falls back to English when that locale name is not a valid culture, and to the key itself when
 * no text is found.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;

namespace ShopManager
{
	public static class L10n
	{
        public static string Locale()
        {
            return DependencyService.Get<ILocale>().GetCurrent();
        }

		/// <summary>
		/// The comment argument takes no part in the lookup, and a new ResourceManager is built on
		/// every call.
		/// </summary>
		public static string Localize (string key, string comment)
		{
            string culture = Locale();

            ResourceManager resmgr = new ResourceManager(DependencyService.Get<ILocale>().GetResourceRootPath(), typeof(L10n).GetTypeInfo().Assembly);                

            CultureInfo ci = null;
            try
            {
                ci = new CultureInfo(culture);
            }
            catch
            {
                ci = new CultureInfo("en");
            }

            return resmgr.GetString(key, ci);
        }
	}
}

namespace ShopManager
{
	public static class L10nExtension
	{
		public static string L10n(this String key, string comment = "")
		{         
			string loc = ShopManager.L10n.Localize(key, comment);
			// A missing resource gives null from GetString, so both null and empty text fall back
			// to the key.
			if ((loc == "") || (loc == null))
			{
				return key;
			}
			return loc;
		}

	}
}
