// Stand-in for Syncfusion.Licensing: no key is valid here, so the app stays unlicensed and the device
// stand-in shows a licence notice; the controls still work. Only the members the app calls.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The notice the device shows, null while no licence was registered at all.</summary>
        internal static string Notice;

        public static void RegisterLicense(string licenseKey)
        {
            Notice = "Syncfusion licence key \"" + licenseKey + "\" is not valid: unlicensed";
        }
    }
}
