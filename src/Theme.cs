/*
 * Two-value theme returned by ILocale.GetOperatingSystemTheme, with explicit values Light = 0 and
 * Dark = 1.
 */
namespace ShopManager
{
    public enum Theme
    {
        Light = 0,
        Dark = 1
    }
}
