/*
 * Holds app-wide layout constants, the current colour palette and a few values persisted through
 * the cross-platform settings plugin. The palette fields are hex strings without a leading '#'
 * that views pass to Color.FromHex. The static constructor fills them once through SetTheme,
 * choosing dark colours only when AppTheme reads "dark" and PreventDarkMode is off. Changing
 * AppTheme later does not rebuild the palette by itself; the colours change only when SetTheme
 * runs again.
 */
using Plugin.Settings.Abstractions;

namespace ShopManager
{
	/// <summary>
	/// This is the Settings static class that can be used in your Core solution or in any
	/// of your client applications. All settings are laid out the same exact way with getters
	/// and setters. 
	/// </summary>
		
    public static class Settings
    {

		/// <summary>
		/// Fetches the plugin's current settings store on every access rather than holding a
		/// reference.
		/// </summary>
		private static ISettings AppSettings
		{
			get
			{
				return Plugin.Settings.CrossSettings.Current;
            }
		}

        #region Setting Constants

        public const int FontSizePhoneSmall = 13;
        public const int FontSizePhoneBig = 17;
        public const int FontSizeTabletSmall = 15;
        public const int FontSizeTabletBig = 19;

        public const int SpacingPhone = 15;
        public const int SpacingTablet = 25;

        public const int ImageSizePhone = 45;
        public const int ImageSizeTablet = 60;

        /// <summary>
        /// Thickness arguments are left, top, right, bottom. The NoTop variants keep the side
        /// padding of their full counterparts and set top and bottom to zero.
        /// </summary>
        public static Xamarin.Forms.Thickness PaddingTablet = new Xamarin.Forms.Thickness(15, 15, 15, 15);
        public static Xamarin.Forms.Thickness PaddingPhone = new Xamarin.Forms.Thickness(10, 10, 10, 10);
        public static Xamarin.Forms.Thickness PaddingTabletNoTop = new Xamarin.Forms.Thickness(15, 0, 15, 0);
        public static Xamarin.Forms.Thickness PaddingPhoneNoTop = new Xamarin.Forms.Thickness(10, 0, 10, 0);
        public static Xamarin.Forms.Thickness PaddingTabletSmall = new Xamarin.Forms.Thickness(10, 5, 10, 5);
        public static Xamarin.Forms.Thickness PaddingPhoneSmall = new Xamarin.Forms.Thickness(5, 2, 5, 2);

        public static string colorPrimary;
        public static string colorLightPrimary;
        public static string colorAccent;
        public static string colorAccentLight;
        public static string colorDarkPrimary;
        public static string colorBackground;
        public static string colorBackgroundList;
        public static string colorBackgroundListLight;
        public static string colorBackgroundButton;
        public static string colorBackgroundHighlight;
        public static string colorText;
        public static string colorTextInverse;
        public static string colorGray;
        public static string colorBorder;

        /// <summary>
        /// The light palette is the default. It is used when dark mode is prevented, or when
        /// AppTheme is anything but "dark", including the stored default "light" or an unrecognised
        /// value. Both branches assign every colour field, so no value carries over from the
        /// previous theme.
        /// </summary>
        public static void SetTheme()
        {
            if (PreventDarkMode || AppTheme != "dark")
            {
                colorPrimary = "03A9F4";
                colorLightPrimary = "B3E5FC";
                colorAccent = "FF9800";
                colorAccentLight = "FFCC80";
                colorDarkPrimary = "0288D1";
                colorBackground = "FFFFFF";
                colorBackgroundList = "FFFFFF";
                colorBackgroundListLight = "FFFFFF";
                colorBackgroundButton = "EEEEEE";
                colorBackgroundHighlight = "B3E5FC";
                colorText = "000000";
                colorTextInverse = "333333";
                colorGray = "999999";
                colorBorder = "999999";

            }
            else
            {
                colorPrimary = "028BCA";
                colorLightPrimary = "3BBBF7";
                colorAccent = "FF9800";
                colorAccentLight = "FFCC80";
                colorDarkPrimary = "0288D1";
                colorBackground = "000000";
                colorBackgroundList = "000000";
                colorBackgroundListLight = "000000";
                colorBackgroundButton = "666666";
                colorBackgroundHighlight = "B3E5FC";
                colorText = "FFFFFF";
                colorTextInverse = "333333";
                colorGray = "EEEEEE";
                colorBorder = "CCCCCC";
            }

        }
        #endregion

        /// <summary>
        /// Each persisted setting pairs a storage key with the value GetValueOrDefault returns
        /// while that key has never been written.
        /// </summary>
        private const string KeyLastShop = "lastshop";
		private static readonly string DefaultLastShop = string.Empty;
		
		private const string KeyUseTouchId = "touchid";
		private static readonly bool DefaultUseTouchId = false;
		
		private const string KeyAppTheme = "apptheme";
		private static readonly string DefaultAppTheme = "light";

        private const string KeyPreventDarkMode = "preventdarkmode";
        private static readonly bool DefaultPreventDarkMode = false;

        private const string KeyOpenCount = "opencount";
        private static readonly int DefaultOpenCount = 0;

        /// <summary>
        /// Runs before the first use of any Settings member, so the colour fields are filled before
        /// they are first read. Because SetTheme reads AppTheme and PreventDarkMode, the settings
        /// plugin must already work at that point.
        /// </summary>
        static Settings()
        {
            SetTheme();
        }

        /// <summary>
        /// An empty string until a shop is stored.
        /// </summary>
        public static string LastShop
        {
            get { return AppSettings.GetValueOrDefault(KeyLastShop, DefaultLastShop); }
            set { AppSettings.AddOrUpdateValue(KeyLastShop, value); }
        }

        public static bool UseTouchId
        {
            get { return AppSettings.GetValueOrDefault(KeyUseTouchId, DefaultUseTouchId); }
            set { AppSettings.AddOrUpdateValue(KeyUseTouchId, value); }
        }

        /// <summary>
        /// Holds "dark" or "light" as written by App.SetTheme; only "dark" selects the dark
        /// palette.
        /// </summary>
        public static string AppTheme
        {
            get { return AppSettings.GetValueOrDefault(KeyAppTheme, DefaultAppTheme); }
            set { AppSettings.AddOrUpdateValue(KeyAppTheme, value); }
        }

         public static bool PreventDarkMode
        {
            get { return AppSettings.GetValueOrDefault(KeyPreventDarkMode, DefaultPreventDarkMode); }
            set { AppSettings.AddOrUpdateValue(KeyPreventDarkMode, value); }
        }

        /// <summary>
        /// Reads 0 until first written; nothing in this class changes it.
        /// </summary>
        public static int OpenCount
        {
            get { return AppSettings.GetValueOrDefault(KeyOpenCount, DefaultOpenCount); }
            set { AppSettings.AddOrUpdateValue(KeyOpenCount, value); }
        }
        
	}
}
