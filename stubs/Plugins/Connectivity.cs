// Stand-in for Plugin.Connectivity: the machine counts as connected; IsReachable really opens a TCP connection to the host.
// As Android's InetAddress.isReachable does, a bare host is tried on the echo port (7), where a refused connection still
// proves the host reachable.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
	public interface IConnectivity
	{
		bool IsConnected { get; }
		Task<bool> IsReachable(string host, int msTimeout = 5000);
	}
}

namespace Plugin.Connectivity
{
	public class ConnectivityImplementation : IConnectivity
	{
		bool connected = true;

		public bool IsConnected => connected;

		// The host may be "name", "name:port" or a URL.
		public Task<bool> IsReachable(string host, int msTimeout = 5000)
		{
			if (string.IsNullOrWhiteSpace(host))
				return Task.FromResult(false);
			if (host.Contains("://") && Uri.TryCreate(host, UriKind.Absolute, out var uri))
				return Connect(uri.Host, uri.Port, msTimeout, false);
			var colon = host.LastIndexOf(':');
			if (colon > 0 && int.TryParse(host.Substring(colon + 1), out var port))
				return Connect(host.Substring(0, colon), port, msTimeout, false);
			return Connect(host, 7, msTimeout, true);
		}

		async Task<bool> Connect(string host, int port, int msTimeout, bool refusedIsReachable)
		{
			if (!connected)
				return false;
			using (var client = new TcpClient())
			{
				var connect = client.ConnectAsync(host, port);
				try
				{
					if (await Task.WhenAny(connect, Task.Delay(msTimeout)) != connect)
						return false;
					await connect;
					return true;
				}
				catch (SocketException ex)
				{
					return refusedIsReachable && ex.SocketErrorCode == SocketError.ConnectionRefused;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
	}

	public static class CrossConnectivity
	{
		public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
	}
}
