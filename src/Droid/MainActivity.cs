/*
 * Starts the Android app: the launcher activity also opens for view intents with the sm scheme,
 * and OnCreate initialises the UI framework and each plugin before creating the shared App, then
 * hands any push-notification intent to the Firebase plugin. Certificate checks for both the
 * global service point and the image loader's HttpClient accept a server only when there are no
 * SSL policy errors. Later intents and permission results are passed on to the matching plugins,
 * and the lifecycle hooks keep the current-activity plugin pointing at the live activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using Java.Lang;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Internals;

using FFImageLoading.Forms.Platform;

using ZXing.Mobile;
using ZXing.Net.Mobile.Android;
using ZXing.Net.Mobile.Forms.Android;

using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Forms;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Http;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Plugin.StoreReview;
using Plugin.DeviceOrientation;
using Plugin.CurrentActivity;
using Plugin.Fingerprint;
using Plugin.FirebasePushNotification;

using Acr.UserDialogs;

using Syncfusion.XForms.Android.PopupLayout;
using RestSharp;
using Syncfusion.Licensing;

namespace ShopManager.Droid
{
    /// <summary>
    /// Declaring orientation and screen-size changes as handled stops Android from recreating the
    /// activity on rotation, so the Forms app is not reloaded.
    /// </summary>
    [Activity(Label = "ShopManager", Icon = "@mipmap/ic_launcher", Theme = "@style/MyTheme", MainLauncher = true, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    [IntentFilter(new[] { Intent.ActionView },
      DataScheme = "sm",
      Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //AES Needs this otherwise crypto routine crashes on android
            var buggsforandroid = new AesCryptoServiceProvider();

            //Hook up the service validation
            ServicePointManager.ServerCertificateValidationCallback += (o, certificate, chain, errors) => errors == SslPolicyErrors.None;

            #region Xamarin Forms Plugins
            #region Xamarin.Forms
            // Forms must be initialised before the renderers and LoadApplication below use it.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            #endregion
            #region ZxingNetMobile
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            MobileBarcodeScanner.Initialize(Application);
            #endregion
            #region Plugin.Fingerprint
            // The resolver is called each time it is needed, so it returns whichever activity the
            // current-activity plugin holds at that moment.
            CrossFingerprint.SetCurrentActivityResolver(() => CrossCurrentActivity.Current.Activity);
            #endregion
            #region Toasts.Forms.Plugin
            DependencyService.Register<Plugin.Toasts.ToastNotificatorImplementation>();
            Plugin.Toasts.ToastNotificatorImplementation.Init(this, null);
            #endregion
            #region UserDialogs
            UserDialogs.Init(() => this);
            #endregion
            #endregion		

            #region Syncfusion Plugins
            SfPopupLayoutRenderer.Init();
            #endregion

            #region Framework
            CachedImageRenderer.Init(true);

            //FFImageLoading
            var handler = new HttpClientHandler();
            // Client certificates are not picked automatically, and the callback accepts the
            // server only when validation found no errors.
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;
            handler.ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) => { return policyErrors == SslPolicyErrors.None; };
            HttpClient httpClient = new HttpClient(handler);
            // Image downloads for CachedImage go through this client, so they follow the same
            // certificate rule.
            FFImageLoading.ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration
            {
                HttpClient = httpClient,
            });

            // Pixels divided by density give device-independent units, truncated: 1080 px at
            // density 2.625 gives 411.
            App.ScreenWidth = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
            App.ScreenHeight = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);

            //Xamarin Forms
            LoadApplication(new App());
            #endregion

            #region Plugin.FirebasePushNotifications
            // This runs after LoadApplication, so a notification that launched the app is handled
            // once the Forms app exists.
            FirebasePushNotificationManager.ProcessIntent(this, Intent, true);
            #endregion
        }

        #region Plugin.FirebasePushNotifications

        // Intents delivered to the already running activity arrive here rather than in OnCreate,
        // so they are passed to the plugin the same way.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            FirebasePushNotificationManager.ProcessIntent(this, intent, true);
        }

        #endregion

        #region Plugin.Fingerprint

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        #endregion

        #region Plugin.CurrentActivity

        // Each of these hooks stores the activity passed in as the plugin's current activity,
        // which the fingerprint resolver reads.
        public void OnActivityCreated(Activity activity, global::Android.OS.Bundle savedInstanceState) { CrossCurrentActivity.Current.Activity = activity; }
        public void OnActivityResumed(Activity activity) { CrossCurrentActivity.Current.Activity = activity; }
        public void OnActivityStarted(Activity activity) { CrossCurrentActivity.Current.Activity = activity; }

        #endregion
    }
}
