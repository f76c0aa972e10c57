// Device stand-in: the Xamarin.Forms platform of this text device (one thread with a
// SynchronizationContext main loop), its screen and its locale. It does here what the Android head
// (src/Droid/MainActivity.cs, src/Android/Locale_Android.cs) does on a phone.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIns;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(DeviceStandIn.DeviceLocale))]

namespace DeviceStandIn
{
    /// <summary>
    /// The main thread's loop. Async void methods announce themselves through OperationStarted and
    /// OperationCompleted, so the loop knows when the app is idle.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread = Thread.CurrentThread;
        int _operations;

        public Action<Exception> OnError = e => Console.WriteLine("! app error: " + e);

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref _operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        /// <summary>
        /// Runs posted work until the app waits for nothing but its user: no work queued, and every
        /// running async method waits for an open dialog. Gives up after the timeout.
        /// </summary>
        public void RunUntilIdle(Action afterEach, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                if (_queue.TryTake(out var action, Volatile.Read(ref _operations) <= DeviceSeam.Questions.Count ? 50 : 200))
                {
                    Run(action);
                    afterEach();
                }
                else if (Volatile.Read(ref _operations) <= DeviceSeam.Questions.Count)
                {
                    return;
                }
            }
            Console.WriteLine("! still busy after " + timeout.TotalSeconds + " s");
        }
    }

    /// <summary>What Xamarin.Forms asks of a platform.</summary>
    public class PlatformServices : IPlatformServices
    {
        readonly MainLoop _loop;

        public PlatformServices(MainLoop loop)
        {
            _loop = loop;
        }

        public OSAppTheme Theme = OSAppTheme.Light;

        public bool IsInvokeRequired => !_loop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => Theme;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new LoopTicker();

        public Assembly[] GetAssemblies() => new[]
        {
            typeof(ShopManager.App).Assembly, typeof(DeviceSeam).Assembly, typeof(PlatformServices).Assembly, typeof(Application).Assembly
        };

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

        /// <summary>
        /// Opening a URL only shows a notice; no browser starts, unlike on Android.
        /// </summary>
        public void OpenUriAction(Uri uri) => DeviceSeam.Show("opened URL: " + uri.AbsoluteUri);

        readonly System.Collections.Generic.HashSet<Timer> _timers = new System.Collections.Generic.HashSet<Timer>();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Post(__ =>
            {
                if (!callback() && _timers.Remove(timer))
                    timer.Dispose();
            }, null), null, Timeout.Infinite, Timeout.Infinite);
            _timers.Add(timer);
            timer.Change(interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Always a zero size, so a view that asks the platform to measure it gets 0 by 0, where an
        /// Android renderer measures its native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    /// <summary>The app's own storage (the image cache of Xamarin.Forms): a folder under the user's local data.</summary>
    class AppStorage : IIsolatedStorageFile
    {
        static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ShopManager", "storage");

        static string PathOf(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(PathOf(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
    }

    /// <summary>Animations have no frames to draw here.</summary>
    class LoopTicker : Ticker
    {
        /// <summary>
        /// No timer starts, so no tick is ever sent and animations never advance, unlike the
        /// Android ticker, which ticks each frame.
        /// </summary>
        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    /// <summary>The device's screen, in device-independent units.</summary>
    public class ScreenInfo : DeviceInfo
    {
        Size _size = new Size(411, 823);

        public override Size PixelScreenSize => new Size(_size.Width * ScalingFactor, _size.Height * ScalingFactor);
        public override Size ScaledScreenSize => _size;
        public override double ScalingFactor => 2.625;

        public void Rotate()
        {
            _size = new Size(_size.Height, _size.Width);
            CurrentOrientation = _size.Width < _size.Height ? DeviceOrientation.Portrait : DeviceOrientation.Landscape;
        }
    }

    public class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary: the Device.Styles system styles that the Android provider fills are
        /// absent here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// This device's ILocale: the host's locale, the app's resources, and badge and widget calls shown
    /// on the screen.
    /// </summary>
    public class DeviceLocale : ShopManager.ILocale
    {
        public static PlatformServices Platform;

        public string GetCurrent() => CultureInfo.CurrentCulture.Name;

        public string GetResourceRootPath() => "ShopManager.Droid.Resx.AppResources";

        public Task<ShopManager.Theme> GetOperatingSystemTheme() => Task.FromResult(Platform?.Theme == OSAppTheme.Dark ? ShopManager.Theme.Dark : ShopManager.Theme.Light);

        public void NotifyWidget(string ShopHost, string ApiKey, string ShopId, string CurrencySymbol)
        {
            DeviceSeam.Show($"widget: {ShopHost} shop \"{ShopId}\" {CurrencySymbol}");
        }

        public void SetBadge(int number)
        {
            DeviceSeam.Show("badge: " + number);
        }
    }
}
