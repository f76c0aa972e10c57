// Stand-in for the Xam.Plugin.SimpleAudioPlayer package: a played sound shows on the device stand-in's
// screen. Only the members the app calls.
using StandIns;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(string fileName);
        bool Loop { get; set; }
        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new DeviceAudioPlayer();
    }

    internal class DeviceAudioPlayer : ISimpleAudioPlayer
    {
        string _file;

        public bool Loop { get; set; }

        public bool Load(string fileName)
        {
            _file = fileName;
            return true;
        }

        public void Play()
        {
            DeviceSeam.Show("sound: " + _file + (Loop ? " (loop)" : ""));
        }
    }
}
