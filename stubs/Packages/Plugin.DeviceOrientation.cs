// Stand-in for the Plugin.DeviceOrientation package: the orientation of the device stand-in's screen,
// changed by its `rotate` command. Only the members the app calls.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Landscape,
        Portrait
    }

    public class OrientationChangedEventArgs : System.EventArgs
    {
        public DeviceOrientations Orientation { get; set; }
    }

    public delegate void OrientationChangedEventHandler(object sender, OrientationChangedEventArgs e);

    public interface IDeviceOrientation
    {
        DeviceOrientations CurrentOrientation { get; }
        event OrientationChangedEventHandler OrientationChanged;
    }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static IDeviceOrientation Current => Screen;

        internal static readonly DeviceScreenOrientation Screen = new DeviceScreenOrientation();
    }

    internal class DeviceScreenOrientation : IDeviceOrientation
    {
        /// <summary>
        /// This always starts as Portrait, unlike the real plugin, which reports the device's
        /// actual orientation.
        /// </summary>
        public DeviceOrientations CurrentOrientation { get; private set; } = DeviceOrientations.Portrait;

        public event OrientationChangedEventHandler OrientationChanged;

        internal void Set(DeviceOrientations orientation)
        {
            CurrentOrientation = orientation;
            OrientationChanged?.Invoke(this, new OrientationChangedEventArgs { Orientation = orientation });
        }
    }
}
