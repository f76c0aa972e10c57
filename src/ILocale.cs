/*
 * Declares services the platform supplies: current locale, resource root path, operating-system
 * theme (async), widget updates with shop credentials and currency symbol, and badge count.
 */
using System.Threading.Tasks;

namespace ShopManager
{
    public interface ILocale
    {
        string GetCurrent();
        string GetResourceRootPath();
        Task<Theme> GetOperatingSystemTheme();
        void NotifyWidget(string ShopHost, string ApiKey, string ShopId, string CurrencySymbol);
        void SetBadge(int number);
    }
}
