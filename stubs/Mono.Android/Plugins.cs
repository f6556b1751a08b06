// Stand-in for the Android parts of the plugins and libraries: SQLite.Net's connection string and Android platform (the XLabs cache keeps
// its data in memory, so nothing is opened), the plugins' renderer Init calls (they only keep the renderers linked in; nothing draws here),
// and Xamarin.Auth's Android sign-in screen (GetUI: an intent for an activity where no one signs in by itself).
using Android.App;
using Android.Content;

namespace SQLite.Net
{
	public class SQLiteConnectionString
	{
		public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks)
		{
			DatabasePath = databasePath;
			StoreDateTimeAsTicks = storeDateTimeAsTicks;
		}

		public string DatabasePath { get; }
		public bool StoreDateTimeAsTicks { get; }
	}
}

namespace SQLite.Net.Platform.XamarinAndroid
{
	public class SQLitePlatformAndroid
	{
	}
}

namespace Plugin.CrossPlatformTintedImage.Android
{
	public class TintedImageRenderer
	{
		public static void Init()
		{
		}
	}
}

namespace ImageCircle.Forms.Plugin.Droid
{
	public class ImageCircleRenderer
	{
		public static void Init()
		{
		}
	}
}

namespace FFImageLoading.Forms.Droid
{
	public class CachedImageRenderer
	{
		public static void Init(bool? enableFastRenderer)
		{
		}
	}
}

namespace Plugin.MediaManager.Forms.Android
{
	public class VideoViewRenderer
	{
		public static void Init()
		{
		}
	}
}

namespace Xamarin.Auth
{
	/// <summary>The sign-in page; completing it is up to the host or a test (Authenticator.Current.OnSucceeded).</summary>
	public class WebAuthenticatorActivity : Activity
	{
	}

	public static class AuthenticatorExtensions
	{
		public static Intent GetUI(this Authenticator authenticator, Context context)
		{
			Authenticator.Current = authenticator;
			return new Intent(context, typeof(WebAuthenticatorActivity));
		}
	}
}
