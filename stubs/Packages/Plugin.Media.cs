// Stand-in for the Xam.Plugin.Media package (Plugin.Media): the device stand-in has a camera (its `scan`
// command). Only the members the app calls.
namespace Plugin.Media
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
    }

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();
    }

    internal class DeviceMedia : IMedia
    {
        public bool IsCameraAvailable => true;
    }
}
