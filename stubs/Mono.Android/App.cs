// Stand-in for Mono.Android: the application model (Android.App: Activity with its lifecycle, [Activity], Application, Instrumentation;
// Android.Content: Context, Intent and its flags; Android.OS.Bundle; Android.Content.PM (the package manager: the launched app's own package, whose
// versionName is the head project's ApplicationDisplayVersion); Android.Content.Res.Resources; Android.Util.DisplayMetrics).
// The host creates the launcher activity and calls Instrumentation.CallActivityOnCreate, as Android does. An activity started while
// another's OnCreate runs is created and its OnCreate called once that callback returns, as Android's main looper does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.OS
{
	/// <summary>Saved instance state; null on a first launch.</summary>
	public sealed class Bundle : Java.Lang.Object
	{
	}
}

namespace Android.Util
{
	public enum ComplexUnitType
	{
		Dip,
		Sp
	}

	/// <summary>The screen of a plain phone: 1080 x 1920 pixels at 3x (360 x 640 dp).</summary>
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 1920;
		public float Density { get; set; } = 3f;
		public float ScaledDensity { get; set; } = 3f;
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public static Resources System { get; } = new Resources();

		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Landscape = 0,
		Portrait = 1
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}

	public enum Permission
	{
	}

	[Flags]
	public enum PackageInfoFlags
	{
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		/// <summary>The installed package of that name (an app's assembly): its versionName, from the ApplicationDisplayVersion its project sets.</summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo
		{
			VersionName = Assembly.Load(packageName).GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "ApplicationDisplayVersion")?.Value
		};
	}
}

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public virtual Resources Resources => Resources.System;

		public PackageManager PackageManager { get; } = new PackageManager();

		/// <summary>The launched app's package: here the assembly of its first activity.</summary>
		public string PackageName => Android.App.ActivityThread.Package?.GetName().Name;

		public void StartActivity(Type type) => StartActivity(new Intent(this, type));

		public virtual void StartActivity(Intent intent) => Android.App.ActivityThread.Start(intent);
	}

	public class Intent : Java.Lang.Object
	{
		public Intent(Context packageContext, Type type)
		{
			ActivityType = type;
		}

		/// <summary>The activity class the intent starts.</summary>
		public Type ActivityType { get; }

		/// <summary>
		/// The flags are dropped in this stub; Android's AddFlags adds them to the intent's flags.
		/// </summary>
		public Intent AddFlags(ActivityFlags flags) => this;
	}

	[Flags]
	public enum ActivityFlags
	{
		NewTask = 268435456
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Application : Context
	{
		/// <summary>The application's context.</summary>
		public static Context Context { get; } = new Application();
	}

	public class Activity : Context
	{
		public Intent Intent { get; set; }

		public bool IsFinishing { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

		public virtual void OnBackPressed() => Finish();

		/// <summary>
		/// Always false in this stub, unlike Android, which hands the event to the window's views
		/// and then OnTouchEvent and reports whether it was consumed.
		/// </summary>
		public virtual bool DispatchTouchEvent(MotionEvent ev) => false;

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}

		public virtual void Finish()
		{
			IsFinishing = true;
			ActivityThread.Remove(this);
		}
	}

	public class Instrumentation
	{
		/// <summary>Runs the activity's OnCreate (then the activities it started), as Android does when it creates an activity.</summary>
		public void CallActivityOnCreate(Activity activity, Bundle icicle) => ActivityThread.Create(activity, icicle);
	}

	/// <summary>The main thread's activity stack and its queue of activities to start.</summary>
	static class ActivityThread
	{
		static readonly object sync = new object();
		static readonly List<Activity> activities = new List<Activity>();
		static readonly Queue<Intent> pending = new Queue<Intent>();
		static int callbacks;

		internal static Assembly Package { get; private set; }

		internal static void Create(Activity activity, Bundle state)
		{
			lock (sync)
			{
				Package = Package ?? activity.GetType().Assembly;
				var top = activities.Count > 0 ? activities[activities.Count - 1] : null;
				if (top != null && top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
					top.Finish();
				activities.Add(activity);
				callbacks++;
				try
				{
					activity.PerformCreate(state);
				}
				finally
				{
					callbacks--;
				}
				RunPending();
			}
		}

		internal static void Start(Intent intent)
		{
			if (intent.ActivityType == null || !typeof(Activity).IsAssignableFrom(intent.ActivityType))
				throw new ArgumentException("No activity found to handle the intent.");
			lock (sync)
			{
				pending.Enqueue(intent);
				RunPending();
			}
		}

		static void RunPending()
		{
			while (callbacks == 0 && pending.Count > 0)
			{
				var intent = pending.Dequeue();
				var activity = (Activity)Activator.CreateInstance(intent.ActivityType);
				activity.Intent = intent;
				Create(activity, null);
			}
		}

		internal static void Remove(Activity activity)
		{
			lock (sync)
				activities.Remove(activity);
		}
	}
}
