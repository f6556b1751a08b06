// Stand-in for the app's backend server (not part of this repository): starts it.
// Usage: IXRIREX.Server [port (default 5080)] [seed file (default seed.json beside the program)]
using System;
using System.Threading;

namespace IXRIREX.Server
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
			using var server = new IxrirexServer(port, args.Length > 1 ? args[1] : null);
			using var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
			server.Start();
			Console.WriteLine("IXRIREX backend stand-in listening on " + server.BaseUrl);
			stop.Wait();
		}
	}
}
