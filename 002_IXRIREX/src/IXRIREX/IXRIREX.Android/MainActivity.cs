/*
 * Hosts the Xamarin.Forms app in a portrait-only Android activity, reached through a splash
 * launcher activity. OnCreate first initialises Forms, then fills shared AppHelper state such as
 * the screen size in dp. It then sets up the XLabs resolver, the control plugins and push
 * notifications, and only then loads the App. Touch events pass through a gesture dispatcher
 * before normal handling, and permission results go to the permissions plugin.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using IXRIREX;
using FFImageLoading.Forms.Droid;
using TwinTechs;
using TwinTechs.Controls;
using TwinTechs.Droid.Controls;
using TwinTechs.Example;
using TwinTechs.Gestures;
using TwinTechs.Virtualisation;
using TwinTechsForms.Handlers;
using TwinTechsFormsExample;
using Xamarin.Forms;
using XLabs.Caching;
using XLabs.Caching.SQLite;
using XLabs.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;
using XLabs.Serialization;
using XLabs.Serialization.ServiceStack;
using SQLite.Net.Platform.XamarinAndroid;

namespace IXRIREX.Droid
{
    /// <summary>
    /// Rotation and size changes are declared as handled, so the activity is not recreated when
    /// they happen.
    /// </summary>
    [Activity(Theme = "@style/IxrirexTheme", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : XFormsApplicationDroid
    {
        GestureTouchDispatcher _gestureTouchDispatcher;
        
        /// <summary>
        /// Left empty without calling base, so the hardware back button does nothing here.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Console.WriteLine(e);
            };

            // Forms must be initialised before the renderers and plugins below are set up and
            // before LoadApplication.
            Forms.Init(this, savedInstanceState);

            Forms.SetTitleBarVisibility(AndroidTitleBarVisibility.Never);

            _gestureTouchDispatcher = new GestureTouchDispatcher(this);
            AppHelper.FastCellCache = FastCellCache.Instance;

            var displayMetrics = Resources.DisplayMetrics;
            AppHelper.ScreenSize = new Xamarin.Forms.Size(ConvertPixelsToDp(displayMetrics.WidthPixels), ConvertPixelsToDp(displayMetrics.HeightPixels));

            GestureRecognizerExtensions.Factory = new NativeGestureRecognizerFactory();

            // If a resolver already exists in this process, it is reused and only its app context
            // is pointed at this new activity; otherwise the container is built once.
            if (Resolver.IsSet)
                (Resolver.Resolve<XLabs.Platform.Mvvm.IXFormsApp>() as XLabs.Platform.Mvvm.IXFormsApp<XLabs.Forms.XFormsApplicationDroid>).AppContext = this;
            else
                SetIoc();

            Plugin.CrossPlatformTintedImage.Android.TintedImageRenderer.Init();
            ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();
            CachedImageRenderer.Init(true);
            Acr.UserDialogs.UserDialogs.Init(this);

            Plugin.MediaManager.Forms.Android.VideoViewRenderer.Init();

            DLToolkit.Forms.Controls.FlowListView.Init();

            PushNotification.Plugin.CrossPushNotification.Initialize<CrossPushNotificationListener>(IxrirexConstants.PUSH_SENDER_ID);
            PushNotification.Plugin.CrossPushNotification.Current.Register();

            LoadApplication(new App());
        }

        /// <summary>
        /// Registers the device, its display, a JSON serializer, the container itself, the app
        /// object and a SQLite-backed cache stored as xforms.db in the app data directory; the
        /// cache is built by a factory when first resolved.
        /// </summary>
        private void SetIoc()
        {
            // Initialize the Dependency Injection container
            var container = new SimpleContainer();
            //calculate per-platform path for database
            var xforms = new XFormsAppDroid();
            xforms.Init(this, true);
            var documents = xforms.AppDataDirectory;
            var pathToDatabase = Path.Combine(documents, "xforms.db");

            //for each platform, register any implementation of the interface that is used in a PCL service
            container.Register(t => AndroidDevice.CurrentDevice)
            .Register(t => t.Resolve<XLabs.Platform.Device.IDevice>().Display)
            .Register<IJsonSerializer, JsonSerializer>()
            .Register(container as IDependencyContainer)
            .Register<XLabs.Platform.Mvvm.IXFormsApp>(xforms)
            .Register<ISimpleCache>(t => new SQLiteSimpleCache(new SQLitePlatformAndroid(),
                new SQLite.Net.SQLiteConnectionString(pathToDatabase, true),
                t.Resolve<IJsonSerializer>()));
            Resolver.SetResolver(container.GetResolver());
        }

        private int ConvertPixelsToDp(float pixelValue)
        {
            // The fraction is truncated, e.g. 1080 px at density 2.625 gives 411.43, so 411 dp.
            var dp = (int)(pixelValue / Resources.DisplayMetrics.Density);
            return dp;
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // The gesture dispatcher sees every touch first, and the base call still delivers it
            // to the views.
            _gestureTouchDispatcher.DispatchTouchEvent(ev);

            return base.DispatchTouchEvent(ev);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }

    /// <summary>
    /// NoHistory keeps the splash off the back stack once it has started MainActivity.
    /// </summary>
    [Activity(Label = "Instrumental.ly", MainLauncher = true, NoHistory = true, Theme = "@style/IxrirexTheme.Splash", Icon = "@drawable/icon")]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
        }
    }
}
