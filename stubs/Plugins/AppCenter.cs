// Stand-in for Microsoft.AppCenter (Analytics, Crashes, Distribute, Push): starting and tracking do nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		/// <summary>
		/// Empty here, unlike AppCenter, which starts the given services.
		/// </summary>
		public static void Start(string appSecret, params Type[] services)
		{
		}
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public class Analytics
	{
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public class Crashes
	{
		public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
		{
		}
	}
}

namespace Microsoft.AppCenter.Distribute
{
	public class Distribute
	{
	}
}

namespace Microsoft.AppCenter.Push
{
	public class Push
	{
	}
}
