// Stand-in for Plugin.Share: nothing leaves the machine; each share and clipboard text is recorded for the host or a test to read.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
	public class ShareMessage
	{
		public string Title { get; set; }
		public string Text { get; set; }
		public string Url { get; set; }
	}
}

namespace Plugin.Share
{
	public class ShareImplementation
	{
		/// <summary>Every message shared, oldest first.</summary>
		public List<ShareMessage> Shared { get; } = new List<ShareMessage>();

		/// <summary>The clipboard's text.</summary>
		public string ClipboardText { get; private set; }

		public bool SupportsClipboard => true;

		public Task<bool> Share(ShareMessage message)
		{
			lock (Shared)
				Shared.Add(message);
			return Task.FromResult(true);
		}

		public Task<bool> SetClipboardText(string text, string label = null)
		{
			ClipboardText = text;
			return Task.FromResult(true);
		}
	}

	public static class CrossShare
	{
		public static ShareImplementation Current { get; } = new ShareImplementation();
	}
}
