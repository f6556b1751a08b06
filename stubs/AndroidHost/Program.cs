// The host program: launches the app as Android does and prints the page it shows. Optional argument: the API base URL (e.g. http://127.0.0.1:5080).
using System;

namespace AndroidHost
{
	static class Program
	{
		static int Main(string[] args)
		{
			var app = Launcher.Launch(args.Length > 0 ? args[0] : null);
			Console.WriteLine("Shown page: " + Launcher.Describe(app?.MainPage));
			return 0;
		}
	}
}
