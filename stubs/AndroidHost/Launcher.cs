// The host's part of Android at launch: find the activity marked MainLauncher = true in the head (IXRIREX.Droid), create it and call
// its OnCreate through Instrumentation, as Android does; whatever it starts (MainActivity, which loads the app) follows from there.
using System;
using System.IO;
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
			GiveAppFilesFolder();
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

		/// <summary>Android gives every app a files folder (SpecialFolder.Personal); here it is made under the temp folder when the machine has none.</summary>
		static void GiveAppFilesFolder()
		{
			if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != "")
				return;
			var files = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "IXRIREX.files")).FullName;
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
		}

		/// <summary>Sets IXRIREX.IxrirexConstants.IXRIREX_API_URL to the URL and IXRIREX_API_HOST to its host.</summary>
		public static void PointApiAt(string apiUrl)
		{
			IXRIREX.IxrirexConstants.IXRIREX_API_URL = apiUrl.TrimEnd('/');
			IXRIREX.IxrirexConstants.IXRIREX_API_HOST = new Uri(apiUrl).Host;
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
