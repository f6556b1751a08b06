// Stand-in for Mono.Android's Java bindings: Java.Lang.Object (base of the Android objects), ICharSequence,
// Java.Net.InetAddress (name lookup handed to System.Net.Dns) and Java.Util.Regex (handed to System.Text.RegularExpressions).
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Empty in this stub; Mono.Android's Java.Lang.Object releases its reference to the Java
		/// peer here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public interface ICharSequence
	{
	}
}

namespace Java.Net
{
	public class InetAddress : Java.Lang.Object
	{
		InetAddress(IPAddress address)
		{
			HostAddress = address.ToString();
		}

		public string HostAddress { get; }

		public static InetAddress GetByName(string host)
		{
			var addresses = Dns.GetHostAddresses(host);
			return new InetAddress(addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.First());
		}
	}
}

namespace Java.Util.Regex
{
	public sealed class Pattern : Java.Lang.Object
	{
		readonly System.Text.RegularExpressions.Regex regex;

		Pattern(string pattern)
		{
			regex = new System.Text.RegularExpressions.Regex(pattern);
		}

		public static Pattern Compile(string regex) => new Pattern(regex);

		public Matcher Matcher(string input) => new Matcher(regex, input);
	}

	public sealed class Matcher : Java.Lang.Object
	{
		readonly System.Text.RegularExpressions.Regex regex;
		readonly string input;
		System.Text.RegularExpressions.Match match;

		internal Matcher(System.Text.RegularExpressions.Regex regex, string input)
		{
			this.regex = regex;
			this.input = input;
		}

		public bool Find()
		{
			match = match == null ? regex.Match(input) : match.NextMatch();
			return match.Success;
		}

		public int Start() => Current.Index;

		public int End() => Current.Index + Current.Length;

		/// <summary>
		/// A group that took no part in the match gives an empty string here, where Java gives
		/// null.
		/// </summary>
		public string Group(int group) => Current.Groups[group].Value;

		System.Text.RegularExpressions.Match Current => match != null && match.Success ? match : throw new InvalidOperationException("No match available");
	}
}
