// Stand-in for the app's backend server (not part of this repository): the HTTP side (listener, requests, sessions, answers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXRIREX.Server
{
	/// <summary>The backend on http://127.0.0.1:port, serving the routes IxrirexRestClient calls, from memory.</summary>
	public partial class IxrirexServer : IDisposable
	{
		public const string SessionCookie = "ixrirex.sid";

		readonly HttpListener listener = new HttpListener();
		readonly Store store = new Store();
		readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
		readonly Dictionary<string, (byte[] Data, string Type)> blobs = new Dictionary<string, (byte[], string)>();
		readonly Dictionary<string, Func<Request, object>> routes;
		readonly Dictionary<string, JObject> providerAccounts = new Dictionary<string, JObject>();
		long userLimit = 100000;

		/// <param name="port">the port on 127.0.0.1; 0 picks a free one</param>
		/// <param name="seedPath">the JSON file of reference data; null takes seed.json beside the program, if there</param>
		public IxrirexServer(int port = 5080, string seedPath = null)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener.Prefixes.Add(BaseUrl + "/");
			routes = Routes();
			seedPath = seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
			if (File.Exists(seedPath))
				Seed(JObject.Parse(File.ReadAllText(seedPath)));
		}

		public int Port { get; }

		/// <summary>The address the app's IXRIREX_API_URL should hold (no trailing slash).</summary>
		public string BaseUrl => "http://127.0.0.1:" + Port;

		/// <summary>Host/test: how many users may register (the seed's "userLimit", else 100000).</summary>
		public long UserLimit { get => userLimit; set => userLimit = value; }

		/// <summary>Host/test: copies of the documents stored in a collection ("feedback", "devices", ...).</summary>
		public JObject[] Documents(string collection)
		{
			lock (store)
				return store[collection].Select(d => (JObject)d.DeepClone()).ToArray();
		}

		/// <summary>Host/test: the sign-in provider ("facebook", "google", "twitter") signs this account in (a username, and what else the user has), once, the next time the app goes through it.</summary>
		public void SignInNext(string provider, JObject account)
		{
			lock (store)
				providerAccounts[provider] = (JObject)account.DeepClone();
		}

		public void Start()
		{
			listener.Start();
			Task.Run(Loop);
		}

		public void Stop()
		{
			if (listener.IsListening)
				listener.Stop();
		}

		public void Dispose()
		{
			Stop();
			listener.Close();
		}

		// reference data: every array of the seed file becomes a collection of that name
		void Seed(JObject seed)
		{
			userLimit = (long?)seed["userLimit"] ?? userLimit;
			foreach (var p in seed.Properties().Where(p => p.Value is JArray))
				foreach (var doc in p.Value.OfType<JObject>())
				{
					doc["_id"] = Store.IdOf(doc) ?? Store.NewId();
					doc.Remove("id");
					store[p.Name].Add(doc);
				}
		}

		async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			var response = context.Response;
			Answer answer;
			try
			{
				var request = Read(context);
				lock (store)
				{
					me = request.User = request.Cookie(SessionCookie) is string sid && sessions.TryGetValue(sid, out var uid) ? store.Get("users", uid) : null;
					var segments = request.Path.Trim('/').Split('/');
					var key = request.Method + " /" + segments[0] + (segments.Length > 1 ? "/*" : "");
					var result = routes.TryGetValue(key, out var route) ? route(request) : throw new HttpError(404, "No route " + request.Method + " " + request.Path);
					answer = result as Answer ?? Answer.Json(result as JToken ?? new JObject());
				}
			}
			catch (HttpError e)
			{
				answer = Answer.Json(e.Body ?? new JObject { ["error"] = e.Message }, e.Status);
			}
			catch (JsonException e)
			{
				answer = Answer.Json(new JObject { ["error"] = e.Message }, 400);
			}
			catch (Exception e)
			{
				answer = Answer.Json(new JObject { ["error"] = e.Message }, 500);
			}
			try
			{
				response.StatusCode = answer.Status;
				response.ContentType = answer.Type;
				if (answer.Cookie != null)
					response.AppendHeader("Set-Cookie", answer.Cookie);
				if (answer.Location != null)
					response.RedirectLocation = answer.Location;
				response.ContentLength64 = answer.Body.Length;
				response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
				response.Close();
			}
			catch (Exception)
			{
				response.Abort();
			}
		}

		static Request Read(HttpListenerContext context)
		{
			var http = context.Request;
			var body = new MemoryStream();
			http.InputStream.CopyTo(body);
			var raw = http.RawUrl ?? "/";
			var question = raw.IndexOf('?');
			var request = new Request
			{
				Method = http.HttpMethod,
				Path = Uri.UnescapeDataString(question < 0 ? raw : raw.Substring(0, question)),
				Query = ParseQuery(question < 0 ? "" : raw.Substring(question + 1)),
				Host = http.Url?.Authority ?? http.UserHostName,
				Cookies = http.Cookies,
			};
			var bytes = body.ToArray();
			var type = http.ContentType ?? "";
			if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
				request.Parts = Multipart(bytes, type);
			else if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
				request.Form = ParseQuery(Encoding.UTF8.GetString(bytes));
			else if (bytes.Length > 0)
			{
				try
				{
					request.Body = JToken.Parse(Encoding.UTF8.GetString(bytes));
				}
				catch (JsonException)
				{
				}
			}
			foreach (var part in request.Parts.Where(p => p.FileName == null))
				request.Form[part.Name] = Encoding.UTF8.GetString(part.Data);
			return request;
		}

		// either the JSON the client puts after '?' or plain name=value pairs
		static JObject ParseQuery(string query)
		{
			var text = Uri.UnescapeDataString(query).Trim();
			if (text.StartsWith("{"))
				return JObject.Parse(text);
			var result = new JObject();
			foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				var eq = pair.IndexOf('=');
				string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
				result[Decode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
			}
			return result;
		}

		static List<Part> Multipart(byte[] body, string contentType)
		{
			var parts = new List<Part>();
			var boundary = contentType.Substring(contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase) + 9).Trim('"', ' ');
			var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
			var starts = new List<int>();
			for (int at = 0, found; (found = body.AsSpan(at).IndexOf(delimiter)) >= 0; at += found + delimiter.Length)
				starts.Add(at + found);
			for (int i = 0; i + 1 < starts.Count; i++)
			{
				var from = starts[i] + delimiter.Length + 2;
				var segment = body.AsSpan(from, starts[i + 1] - from - 2);
				var split = segment.IndexOf("\r\n\r\n"u8);
				if (split < 0)
					continue;
				var headers = Encoding.UTF8.GetString(segment.Slice(0, split));
				string Header(string name)
				{
					var m = System.Text.RegularExpressions.Regex.Match(headers, name + "=\"([^\"]*)\"|" + name + ": *([^\r\n]*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
					return m.Success ? (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) : null;
				}
				parts.Add(new Part { Name = Header("name"), FileName = Header("filename"), Type = Header("Content-Type"), Data = segment.Slice(split + 4).ToArray() });
			}
			return parts;
		}

		public class Part
		{
			public string Name, FileName, Type;
			public byte[] Data;
		}

		public class Request
		{
			public string Method, Path, Host;
			public JObject Query, Form = new JObject();
			public JToken Body;
			public List<Part> Parts = new List<Part>();
			public CookieCollection Cookies;
			public JObject User;

			public string UserId => Store.IdOf(User);
			public JObject Json => Body as JObject ?? Form;
			public string Cookie(string name) => Cookies?[name]?.Value;
			public string Segment => Path.Substring(Path.IndexOf('/', 1) + 1);

			/// <summary>A named value from the query, the form or the JSON body.</summary>
			public string Param(string name) => Store.Str(Query, name) ?? Store.Str(Form, name) ?? Store.Str(Body as JObject, name);

			public JObject NeedUser() => User ?? throw new HttpError(401, "Not signed in");
		}

		public class Answer
		{
			public int Status = 200;
			public string Type = "application/json; charset=utf-8";
			public byte[] Body;
			public string Cookie, Location;

			public static Answer Json(JToken json, int status = 200) =>
				new Answer { Status = status, Body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None)) };

			public static Answer Text(string text, string type = "text/plain; charset=utf-8", int status = 200) =>
				new Answer { Status = status, Type = type, Body = Encoding.UTF8.GetBytes(text) };
		}

		public class HttpError : Exception
		{
			public readonly int Status;
			public readonly JObject Body;

			public HttpError(int status, string message, JObject body = null) : base(message)
			{
				Status = status;
				Body = body;
			}
		}
	}
}
