// Stand-in for Plugin.DownloadManager: really downloads the URL (HttpClient) to the path PathNameForDownloadedFile gives,
// raising the file's status and progress changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
	public enum DownloadFileStatus
	{
		INITIALIZED,
		PENDING,
		RUNNING,
		COMPLETED,
		CANCELED,
		FAILED
	}

	public interface IDownloadFile : INotifyPropertyChanged
	{
		string Url { get; }
		IDictionary<string, string> Headers { get; }
		DownloadFileStatus Status { get; }
		string StatusDetails { get; }
		float TotalBytesExpected { get; }
		float TotalBytesWritten { get; }
		string DestinationPathName { get; }
	}
}

namespace Plugin.DownloadManager
{
	public class DownloadFileImplementation : IDownloadFile
	{
		DownloadFileStatus status;
		float written;

		public DownloadFileImplementation(string url, IDictionary<string, string> headers)
		{
			Url = url;
			Headers = headers ?? new Dictionary<string, string>();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Url { get; }
		public IDictionary<string, string> Headers { get; }
		public string StatusDetails { get; internal set; }
		public float TotalBytesExpected { get; internal set; }
		public string DestinationPathName { get; internal set; }
		internal CancellationTokenSource Cancel { get; } = new CancellationTokenSource();

		/// <summary>Completes when the download has ended (completed, cancelled or failed).</summary>
		public Task Task { get; internal set; } = Task.CompletedTask;

		public DownloadFileStatus Status
		{
			get => status;
			internal set { status = value; Changed(); }
		}

		public float TotalBytesWritten
		{
			get => written;
			internal set { written = value; Changed(); }
		}

		void Changed([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}

	public class DownloadManagerImplementation
	{
		public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

		public IDownloadFile CreateDownloadFile(string url, IDictionary<string, string> headers = null)
			=> new DownloadFileImplementation(url, headers);

		/// <summary>
		/// mobileNetworkAllowed is ignored in this stub, while the plugin keeps the download off
		/// mobile data when it is false.
		/// </summary>
		public void Start(IDownloadFile i, bool mobileNetworkAllowed = true)
		{
			var file = (DownloadFileImplementation)i;
			file.DestinationPathName = PathNameForDownloadedFile?.Invoke(file)
				?? Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(file.Url).LocalPath));
			file.Status = DownloadFileStatus.PENDING;
			// The download runs in this process through HttpClient, whereas the plugin hands it to
			// the platform's download service (Android's DownloadManager, an iOS background
			// session).
			file.Task = Task.Run(() => Run(file));
		}

		async Task Run(DownloadFileImplementation file)
		{
			try
			{
				using (var client = new HttpClient())
				using (var request = new HttpRequestMessage(HttpMethod.Get, file.Url))
				{
					foreach (var header in file.Headers)
						request.Headers.TryAddWithoutValidation(header.Key, header.Value);
					using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, file.Cancel.Token))
					{
						response.EnsureSuccessStatusCode();
						file.TotalBytesExpected = response.Content.Headers.ContentLength ?? 0;
						file.Status = DownloadFileStatus.RUNNING;
						var folder = Path.GetDirectoryName(file.DestinationPathName);
						if (!string.IsNullOrEmpty(folder))
							Directory.CreateDirectory(folder);
						using (var input = await response.Content.ReadAsStreamAsync())
						using (var output = File.Create(file.DestinationPathName))
						{
							var buffer = new byte[81920];
							int read;
							while ((read = await input.ReadAsync(buffer, 0, buffer.Length, file.Cancel.Token)) > 0)
							{
								await output.WriteAsync(buffer, 0, read);
								file.TotalBytesWritten += read;
							}
						}
					}
				}
				file.Status = DownloadFileStatus.COMPLETED;
			}
			catch (OperationCanceledException)
			{
				file.Status = DownloadFileStatus.CANCELED;
			}
			catch (Exception ex)
			{
				file.StatusDetails = ex.Message;
				file.Status = DownloadFileStatus.FAILED;
			}
		}
	}

	public static class CrossDownloadManager
	{
		public static DownloadManagerImplementation Current { get; } = new DownloadManagerImplementation();
	}
}
