// Stand-in for Plugin.Connectivity: the machine counts as connected (the host may say otherwise with SetConnected);
// IsReachable/IsRemoteReachable really open a TCP connection to the host.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
	public class ConnectivityChangedEventArgs : EventArgs
	{
		public bool IsConnected { get; set; }
	}

	public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

	public interface IConnectivity
	{
		bool IsConnected { get; }
		Task<bool> IsReachable(string host, int msTimeout = 5000);
		Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
		event ConnectivityChangedEventHandler ConnectivityChanged;
	}
}

namespace Plugin.Connectivity
{
	public class ConnectivityImplementation : IConnectivity
	{
		bool connected = true;

		public bool IsConnected => connected;

		public event ConnectivityChangedEventHandler ConnectivityChanged;

		/// <summary>Host/test: switch the network on or off; raises ConnectivityChanged.</summary>
		public void SetConnected(bool value)
		{
			connected = value;
			ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = value });
		}

		// The host may be "name", "name:port" or a URL; without a port, 80 is tried.
		public Task<bool> IsReachable(string host, int msTimeout = 5000)
		{
			if (string.IsNullOrWhiteSpace(host))
				return Task.FromResult(false);
			if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && uri.Host.Length > 0 && host.Contains("://"))
				return IsRemoteReachable(uri.Host, uri.Port, msTimeout);
			var colon = host.LastIndexOf(':');
			if (colon > 0 && int.TryParse(host.Substring(colon + 1), out var port))
				return IsRemoteReachable(host.Substring(0, colon), port, msTimeout);
			return IsRemoteReachable(host, 80, msTimeout);
		}

		public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
		{
			if (!connected)
				return false;
			try
			{
				using (var client = new TcpClient())
				{
					var connect = client.ConnectAsync(host, port);
					return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && client.Connected;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	public static class CrossConnectivity
	{
		public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
	}
}
