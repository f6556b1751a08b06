// Stand-in for Xamarin.Auth: no one is ever signed in by itself; Completed is raised only when the host or a test calls
// OnSucceeded on the authenticator (the one whose sign-in screen was shown last is Authenticator.Current).
using System;
using System.Collections.Generic;

namespace Xamarin.Auth
{
	public class Account
	{
		public Account(string username = null, IDictionary<string, string> properties = null)
		{
			Username = username;
			Properties = properties != null ? new Dictionary<string, string>(properties) : new Dictionary<string, string>();
		}

		public string Username { get; set; }
		public Dictionary<string, string> Properties { get; }
	}

	public class AuthenticatorCompletedEventArgs : EventArgs
	{
		public AuthenticatorCompletedEventArgs(Account account)
		{
			Account = account;
		}

		public bool IsAuthenticated => Account != null;
		public Account Account { get; }
	}

	public class Authenticator
	{
		/// <summary>The authenticator whose sign-in screen was shown last (set by the platform's GetUI).</summary>
		public static Authenticator Current { get; set; }

		public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

		public void OnSucceeded(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
	}

	public class OAuth1Authenticator : Authenticator
	{
		public OAuth1Authenticator(string consumerKey, string consumerSecret, Uri requestTokenUrl, Uri authorizeUrl, Uri accessTokenUrl, Uri callbackUrl)
		{
			ConsumerKey = consumerKey;
			ConsumerSecret = consumerSecret;
			RequestTokenUrl = requestTokenUrl;
			AuthorizeUrl = authorizeUrl;
			AccessTokenUrl = accessTokenUrl;
			CallbackUrl = callbackUrl;
		}

		public string ConsumerKey { get; }
		public string ConsumerSecret { get; }
		public Uri RequestTokenUrl { get; }
		public Uri AuthorizeUrl { get; }
		public Uri AccessTokenUrl { get; }
		public Uri CallbackUrl { get; }
	}
}
