// The host's part of Android at launch: find the activity marked MainLauncher = true in the head (IXRIREX.Droid), create it and call
// its OnCreate through Instrumentation, as Android does; whatever it starts (MainActivity, which loads the app) follows from there.
using System;
using System.Linq;
using System.Reflection;
using Android.App;

namespace AndroidHost
{
	public static class Launcher
	{
		public const string HeadAssemblyName = "IXRIREX.Droid";

		/// <summary>Points the app at the backend (IxrirexConstants.IXRIREX_API_URL and IXRIREX_API_HOST), then launches it; returns the running app.</summary>
		public static Xamarin.Forms.Application Launch(string apiUrl = null)
		{
			if (apiUrl != null)
				PointApiAt(apiUrl);
			var activity = (Activity)Activator.CreateInstance(FindLauncher(Assembly.Load(HeadAssemblyName)));
			new Instrumentation().CallActivityOnCreate(activity, null);
			return Xamarin.Forms.Application.Current;
		}

		/// <summary>The activity class marked [Activity(MainLauncher = true)].</summary>
		public static Type FindLauncher(Assembly head)
		{
			var launchers = head.GetTypes()
				.Where(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
				.ToList();
			if (launchers.Count != 1)
				throw new InvalidOperationException($"{head.GetName().Name} has {launchers.Count} activities with MainLauncher = true; Android needs one.");
			return launchers[0];
		}

		/// <summary>Sets IXRIREX.IxrirexConstants.IXRIREX_API_URL to the URL and IXRIREX_API_HOST to its host (found by name: the class may not be built yet).</summary>
		public static void PointApiAt(string apiUrl)
		{
			var uri = new Uri(apiUrl);
			var constants = Assembly.Load("IXRIREX").GetType("IXRIREX.IxrirexConstants")
				?? throw new InvalidOperationException("IXRIREX.IxrirexConstants is not in the build.");
			Set(constants, "IXRIREX_API_URL", apiUrl.TrimEnd('/'));
			Set(constants, "IXRIREX_API_HOST", uri.Host);
		}

		static void Set(Type type, string name, string value)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Static;
			var field = type.GetField(name, flags);
			if (field != null)
				field.SetValue(null, value);
			else
				(type.GetProperty(name, flags) ?? throw new MissingMemberException(type.FullName, name)).SetValue(null, value);
		}

		/// <summary>"Type "Title"" of the page, followed for a NavigationPage by " > " and its current page.</summary>
		public static string Describe(Xamarin.Forms.Page page)
		{
			if (page == null)
				return "(no page)";
			var text = $"{page.GetType().FullName} \"{page.Title}\"";
			return page is Xamarin.Forms.NavigationPage navigation ? text + " > " + Describe(navigation.CurrentPage) : text;
		}
	}
}
