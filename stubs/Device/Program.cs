// Device stand-in: starts the app as src/Droid/MainActivity.cs does on Android, then reads one command a
// line from stdin and prints the screen once the app is idle. README lists the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.FirebasePushNotification;
using ShopManager;
using StandIns;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    public static class Program
    {
        static readonly TimeSpan BusyLimit = TimeSpan.FromSeconds(30);
        static MainLoop _loop;
        static PlatformServices _platform;
        static ScreenInfo _screenInfo;
        static App _app;
        static Page _visible;
        static readonly Screen Screen = new Screen();
        static readonly object Dialogs = new object();

        public static int Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            _loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(_loop);
            _loop.Post(_ => Start(), null);
            Settle();
            Print();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                try
                {
                    Execute(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                Settle();
                Print();
            }
            return 0;
        }

        /// <summary>What MainActivity.OnCreate does, for this device.</summary>
        static void Start()
        {
            _platform = new PlatformServices(_loop);
            Device.PlatformServices = _platform;
            _screenInfo = new ScreenInfo();
            Device.Info = _screenInfo;
            // The idiom is fixed to Phone, so tablet-only sizes such as ArticlesPage's item size
            // never apply on this device.
            Device.SetIdiom(TargetIdiom.Phone);
            DeviceLocale.Platform = _platform;
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<Plugin.Toasts.ToastNotificatorImplementation>();
            SetScreen();
            SubscribeDialogs();

            _app = new App();
            if (Syncfusion.Licensing.SyncfusionLicenseProvider.Notice != null)
                DeviceSeam.Show("licence: " + Syncfusion.Licensing.SyncfusionLicenseProvider.Notice);
            _app.SendStart();
        }

        /// <summary>
        /// The page dialogs of Xamarin.Forms wait for the device's answer like the others. The handlers
        /// are not async, so they do not count as running work.
        /// </summary>
        static void SubscribeDialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(Dialogs, Page.AlertSignalName, (page, args) =>
                DeviceSeam.Ask("alert", args.Title + ": " + args.Message, null, new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray())
                    .ContinueWith(t => args.SetResult(t.Result != null && t.Result == args.Accept), TaskContinuationOptions.ExecuteSynchronously));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Dialogs, Page.ActionSheetSignalName, (page, args) =>
                DeviceSeam.Ask("action sheet", args.Title, null, args.Buttons.Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToArray())
                    .ContinueWith(t => args.SetResult(t.Result), TaskContinuationOptions.ExecuteSynchronously));
            MessagingCenter.Subscribe<Page, PromptArguments>(Dialogs, Page.PromptSignalName, (page, args) =>
                DeviceSeam.Ask("prompt", args.Title + ": " + args.Message, args.InitialValue ?? "")
                    .ContinueWith(t => args.SetResult(t.Result), TaskContinuationOptions.ExecuteSynchronously));
        }

        static void SetScreen()
        {
            var size = _screenInfo.ScaledScreenSize;
            App.ScreenWidth = (int)size.Width;
            App.ScreenHeight = (int)size.Height;
            DeviceDisplay.MainDisplayInfo = new DisplayInfo(_screenInfo.PixelScreenSize.Width, _screenInfo.PixelScreenSize.Height,
                size.Width < size.Height ? DisplayOrientation.Portrait : DisplayOrientation.Landscape);
        }

        static void Settle()
        {
            UpdatePages();
            _loop.RunUntilIdle(UpdatePages, BusyLimit);
        }

        static void Print()
        {
            try
            {
                foreach (var line in Screen.Draw(_app))
                    Console.WriteLine(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("! app error: " + e);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Enables every page for the platform and sends appearing and disappearing when the visible
        /// page changes, as a platform does.
        /// </summary>
        static void UpdatePages()
        {
            if (_app?.MainPage == null)
                return;
            foreach (var page in Pages(_app.MainPage).Concat(_app.MainPage.Navigation.ModalStack.SelectMany(Pages)))
                page.IsPlatformEnabled = true;
            var visible = Screen.VisiblePage(_app, false);
            if (visible != _visible)
            {
                var old = _visible;
                _visible = visible;
                old?.SendDisappearing();
                visible.SendAppearing();
            }
        }

        static IEnumerable<Page> Pages(Page page)
        {
            yield return page;
            IEnumerable<Page> children = Enumerable.Empty<Page>();
            if (page is FlyoutPage flyout)
                children = new[] { flyout.Flyout, flyout.Detail };
            else if (page is NavigationPage navigation)
                children = navigation.Navigation.NavigationStack;
            foreach (var child in children.Where(c => c != null))
                foreach (var p in Pages(child))
                    yield return p;
        }

        static Target Find(string key, Func<Target, bool> kind)
        {
            var targets = Screen.Targets.Where(kind).ToList();
            if (int.TryParse(key, out var number) && targets.Any(t => t.Number == number))
                return targets.First(t => t.Number == number);
            return targets.LastOrDefault(t => string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase) || string.Equals(t.Label, key, StringComparison.OrdinalIgnoreCase))
                ?? targets.LastOrDefault(t => t.Text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0 || t.Label.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new Exception("nothing named \"" + key + "\" to do that with");
        }

        /// <summary>Splits "KEY VALUE" where KEY is the longest start of the words naming an input.</summary>
        static (Target, string) FindInput(string rest)
        {
            var words = rest.Split(' ');
            for (int n = words.Length; n >= 1; n--)
            {
                var key = string.Join(" ", words.Take(n)).Trim('"');
                try
                {
                    return (Find(key, t => t.Type != null), string.Join(" ", words.Skip(n)));
                }
                catch (Exception)
                {
                }
            }
            throw new Exception("no input named in \"" + rest + "\"");
        }

        static Question OpenQuestion(string kind = null)
        {
            return DeviceSeam.Questions.LastOrDefault(q => kind == null || q.Kind == kind) ?? throw new Exception("no open " + (kind ?? "dialog"));
        }

        static Dictionary<string, object> PushData(string rest)
        {
            var prefixed = new[] { "type", "apikey", "linktitle", "linkurl" };
            return rest.Split(';').Where(p => p.Contains('=')).Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => prefixed.Contains(p[0].Trim()) ? "gcm.notification." + p[0].Trim() : p[0].Trim(), p => (object)p[1]);
        }

        static void Execute(string line)
        {
            var verb = line.Split(' ')[0];
            var rest = line.Substring(verb.Length).Trim();
            Screen.Draw(_app);
            // An open dialog is modal, as on a phone: the page below takes no input.
            if (DeviceSeam.Questions.Count > 0 && new[] { "tap", "type", "toggle", "action", "refresh", "pick", "menu" }.Contains(verb))
                throw new Exception("a " + DeviceSeam.Questions.Last().Kind + " is open: answer or cancel it first");
            switch (verb)
            {
                case "tap":
                    Find(rest, t => t.Tap != null).Tap();
                    break;
                case "type":
                    var (input, value) = FindInput(rest);
                    input.Type(value);
                    break;
                case "toggle":
                    var sw = Find(rest, t => t.Switch != null).Switch;
                    sw.IsToggled = !sw.IsToggled;
                    break;
                case "action":
                    RunAction(rest);
                    break;
                case "refresh":
                    var list = Find(rest == "" ? "pull to refresh" : rest, t => t.PullToRefresh != null).PullToRefresh;
                    list.IsRefreshing = true;
                    ((IListViewController)list).SendRefreshing();
                    break;
                case "pick":
                    var picker = Screen.OpenPickers.LastOrDefault() ?? throw new Exception("no open picker");
                    var choice = picker.Items.Cast<object>().FirstOrDefault(i => string.Equals(picker.TextOf(i), rest, StringComparison.OrdinalIgnoreCase))
                        ?? picker.Items.Cast<object>().FirstOrDefault(i => (picker.TextOf(i) ?? "").IndexOf(rest, StringComparison.OrdinalIgnoreCase) >= 0)
                        ?? throw new Exception("the picker has no \"" + rest + "\"");
                    picker.Pick(choice);
                    break;
                case "answer":
                    var (withButton, button) = DeviceSeam.Questions.Select(q => (q, q.Buttons.FirstOrDefault(b => string.Equals(b, rest, StringComparison.OrdinalIgnoreCase))))
                        .LastOrDefault(pair => pair.Item2 != null);
                    var question = withButton ?? OpenQuestion();
                    if (withButton != null)
                        question.Answer(button);
                    else if (question.Kind == "prompt" || question.Kind == "camera")
                        question.Answer(rest);
                    else
                        throw new Exception("the " + question.Kind + " has no button \"" + rest + "\"");
                    break;
                case "cancel":
                    OpenQuestion().Answer(null);
                    break;
                case "scan":
                    OpenQuestion("camera").Answer(rest);
                    break;
                case "back":
                    Back();
                    break;
                case "menu":
                    var root = (FlyoutPage)_app.MainPage;
                    if (!root.Flyout.IsEnabled || !root.Flyout.IsVisible)
                        throw new Exception("the menu is locked");
                    root.IsPresented = !root.IsPresented;
                    break;
                case "push":
                    CrossFirebasePushNotification.Device.Receive(PushData(rest));
                    break;
                case "pushopen":
                    CrossFirebasePushNotification.Device.Open(PushData(rest));
                    break;
                case "url":
                    App.OpenUrl(rest);
                    break;
                case "rotate":
                    _screenInfo.Rotate();
                    SetScreen();
                    CrossDeviceOrientation.Screen.Set(App.ScreenWidth < App.ScreenHeight ? DeviceOrientations.Portrait : DeviceOrientations.Landscape);
                    break;
                case "theme":
                    _platform.Theme = rest == "dark" ? OSAppTheme.Dark : OSAppTheme.Light;
                    _app.TriggerThemeChanged(new AppThemeChangedEventArgs(_platform.Theme));
                    break;
                case "sleep":
                    _app.SendSleep();
                    break;
                case "resume":
                    _app.SendResume();
                    break;
                case "screen":
                    break;
                default:
                    throw new Exception("unknown command \"" + verb + "\"");
            }
        }

        /// <summary>"action ROW TEXT": ROW is the row's number or text, TEXT one of its context actions.</summary>
        static void RunAction(string rest)
        {
            var words = rest.Split(' ');
            for (int n = words.Length - 1; n >= 1; n--)
            {
                var name = string.Join(" ", words.Skip(n));
                Cell cell;
                try
                {
                    cell = Find(string.Join(" ", words.Take(n)), t => t.Row != null).Row;
                }
                catch (Exception)
                {
                    continue;
                }
                var item = cell.ContextActions.FirstOrDefault(a => string.Equals(a.Text, name, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    ((IMenuItemController)item).Activate();
                    return;
                }
            }
            throw new Exception("no row with the action in \"" + rest + "\"");
        }

        /// <summary>
        /// The hardware back button: it cancels an open dialog, else closes the top modal page, else the
        /// open menu, else goes back in the detail's stack.
        /// </summary>
        static void Back()
        {
            if (DeviceSeam.Questions.Count > 0)
            {
                DeviceSeam.Questions.Last().Answer(null);
                return;
            }
            var navigation = _app.MainPage.Navigation;
            var modal = navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    navigation.PopModalAsync();
                return;
            }
            if (_app.MainPage is FlyoutPage root && root.IsPresented)
                root.IsPresented = false;
            else if (!_app.MainPage.SendBackButtonPressed())
                DeviceSeam.Show("back: nothing left to close");
        }
    }
}
