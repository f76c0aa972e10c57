// Stand-in for the Xam.Plugin.LatestVersion package (app-store service): the store's version is the
// STORE_VERSION environment variable, absent by default, so the installed version counts as the latest.
// Only the members the app calls.
using System;
using System.Threading.Tasks;
using StandIns;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
    }

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new DeviceAppStore();
    }

    internal class DeviceAppStore : ILatestVersion
    {
        public Task<bool> IsUsingLatestVersion()
        {
            var store = Environment.GetEnvironmentVariable("STORE_VERSION");
            var installed = Xamarin.Essentials.VersionTracking.CurrentVersion;
            return Task.FromResult(string.IsNullOrEmpty(store) || new Version(store) <= new Version(installed));
        }

        public Task OpenAppInStore()
        {
            DeviceSeam.Show("store: app page opened");
            return Task.CompletedTask;
        }
    }
}
