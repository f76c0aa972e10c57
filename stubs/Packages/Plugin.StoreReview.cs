// Stand-in for the Plugin.StoreReview package (app-store service): a review request shows on the
// device stand-in's screen. Only the members the app calls.
using System.Threading.Tasks;
using StandIns;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        Task RequestReview(bool testMode);
    }

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new DeviceStoreReview();
    }

    internal class DeviceStoreReview : IStoreReview
    {
        public Task RequestReview(bool testMode)
        {
            DeviceSeam.Show("store: review requested");
            return Task.CompletedTask;
        }
    }
}
