// Stand-in for the Xamarin.Essentials package (its netstandard build only throws): what the app opens,
// mails or dials shows on the device stand-in's screen, the display is the device's screen, and the
// version comes from the app's assembly. Only the members the app calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using StandIns;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            DeviceSeam.Show("opened URL: " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            DeviceSeam.Show($"mail to {string.Join(", ", message.To)}: {message.Subject}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            DeviceSeam.Show("dialed: " + number);
        }
    }

    public static class VersionTracking
    {
        static Version AppVersion => (Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly()).GetName().Version;

        public static void Track()
        {
        }

        /// <summary>Major.minor.build of the app's assembly.</summary>
        public static string CurrentVersion => AppVersion.ToString(3);

        /// <summary>The revision of the app's assembly version.</summary>
        public static string CurrentBuild => AppVersion.Revision.ToString();
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>The shops are reached over any interface that is up, loopback included.</summary>
        public static NetworkAccess NetworkAccess => System.Linq.Enumerable.Any(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces(),
            n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up || n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Unknown) ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public enum DisplayOrientation
    {
        Portrait,
        Landscape
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Orientation = orientation;
        }

        public double Width { get; }
        public double Height { get; }
        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; internal set; }
    }
}
