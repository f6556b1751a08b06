// Stand-in for the app's backend server (not part of this repository): users, sign-in, files and reference data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace IXRIREX.Server
{
	public partial class IxrirexServer
	{
		// fields the server works out itself; what the client sends back for them is dropped
		static readonly string[] UserComputed = { "followers", "following", "uploads", "plays", "following_users", "used", "error", "errors", "idx", "blocked" };

		JObject me;

		Dictionary<string, Func<Request, object>> Routes()
		{
			var routes = new Dictionary<string, Func<Request, object>>
			{
				// users and sign-in
				["GET /userlimitreached"] = r => new JObject { ["value"] = store["users"].Count >= userLimit },
				["POST /users"] = SaveUser,
				["GET /users2"] = r => new JArray(store["users"].Select(u => UserView(u))),
				["GET /users/*"] = r => UserView(r.Segment == "me" ? r.NeedUser() : Found(store.Get("users", r.Segment))),
				["POST /auth/*"] = Login,
				["GET /auth/*"] = ProviderSignIn,
				["GET /userwithfollowers"] = r => UserView(Found(FindOne("users", r.Query)), true),
				["GET /usermeta"] = r => UserView(Found(FindOne("users", r.Query))),
				["GET /nicknameinuse"] = NicknameInUse,
				["GET /topproducers"] = r => new JArray(Query.Find(store["users"].Select(u => UserView(u))
					.Where(u => (long)u["uploads"] > 0 || u.Value<bool?>("isProducer") == true)
					.OrderByDescending(u => (long)u["plays"]).ThenByDescending(u => (long)u["uploads"]).ThenByDescending(u => (long)u["followers"]), r.Query)),
				["GET /userssearch"] = r => new JArray(Query.Find(store["users"].Where(u => Query.Mentions(Criteria(r), Texts(u, "name", "nickname", "tags"))).Select(u => UserView(u)), r.Query)),
				["POST /blockuser"] = BlockUser,
				["POST /twilio"] = SendCode,
				// files
				["POST /s3"] = Upload,
				["GET /s3/*"] = Download,
				["POST /files"] = r => Out(store.Insert("files", Owned(Store.Clean(Body(r)), "createdBy"))),
				["GET /fileduplicatecheck"] = r => Out(store["files"].FirstOrDefault(f => me != null && Store.Str(f, "createdBy") == Store.IdOf(me)
					&& Store.Str(f, "original") == Store.Str(r.Query, "filename"))) ?? new JObject(),
				["GET /getfileinfo"] = FileInfo,
				// reference data and the rest
				["GET /genre"] = r => List("genres", r.Query, "name"),
				["GET /channels2"] = r => List("channels", r.Query, "rank"),
				["GET /channelsearch2"] = r => new JArray(Query.Find(store["channels"].Where(c => Query.Mentions(Criteria(r),
					Texts(c, "master", "namesStrings").Concat((c["names"] as JArray ?? new JArray()).OfType<JObject>().Select(n => Store.Str(n, "name"))))).Select(Out), r.Query, "rank")),
				["GET /tagsghot"] = r => new JArray(Query.Find(Tags(Query.Number(r.Query["days"])).OrderByDescending(t => (long)t["count"]), r.Query)),
				["GET /randomtags"] = r => new JArray(Query.Find(Tags(0).OrderBy(t => Random.Shared.Next()), r.Query)),
				["GET /tagsearch"] = r => new JArray(Query.Find(Tags(0).Where(t => Query.Mentions(Criteria(r), Texts(t, "tag"))), r.Query)),
				["GET /feedbackquestion"] = r => List("feedbackquestions", r.Query, "order"),
				["GET /feedback-question"] = r => List("feedbackquestions", r.Query, "order"),
				["POST /feedback"] = r => Out(store.Insert("feedback", Owned(Store.Clean(Body(r)), "createdBy"))),
				["POST /device"] = SaveDevice,
				["GET /device"] = r => Out(Found(FindOne("devices", r.Query))),
				["GET /updates"] = r => List("updates", r.Query, "order"),
			};
			AddMediaRoutes(routes);
			return routes;
		}

		#region helpers

		static JObject Out(JObject doc)
		{
			if (doc == null)
				return null;
			var copy = (JObject)doc.DeepClone();
			copy["id"] = doc["_id"];
			return copy;
		}

		static T Found<T>(T doc) where T : class => doc ?? throw new HttpError(404, "Not found");

		static JObject Body(Request r) => (JObject)(r.Json?.DeepClone() ?? throw new HttpError(400, "A JSON body is expected"));

		/// <summary>Sets the owner field to the signed-in user when the client left it out.</summary>
		JObject Owned(JObject doc, string field)
		{
			if (Store.Str(doc, field) == null && me != null)
				doc[field] = me["_id"];
			return doc;
		}

		static JObject Without(JObject doc, params string[] fields)
		{
			foreach (var f in fields)
				doc.Remove(f);
			return doc;
		}

		JArray List(string collection, JObject query, string sort) => new JArray(Query.Find(store[collection], query, sort).Select(Out));

		/// <summary>The document named by the query's "_id"/"id", or else the first one matching the query's set fields (the client sends whole objects).</summary>
		JObject FindOne(string collection, JObject query)
		{
			if (Store.IdOf(query) != null)
				return store.Get(collection, Store.IdOf(query));
			var set = new JObject(query.Properties().Where(p => !(p.Value.Type == JTokenType.Boolean && !(bool)p.Value) && !(p.Value.Type == JTokenType.Integer && (long)p.Value == 0)));
			return Query.Find(store[collection], set).FirstOrDefault();
		}

		static string Criteria(Request r) => Store.Str(r.Query, "search")?.Replace('+', ' ').Trim().TrimStart('#');

		static IEnumerable<string> Texts(JObject doc, params string[] fields) =>
			fields.SelectMany(f => doc[f] is JArray a ? a.Select(t => t.Type == JTokenType.String ? (string)t : null) : new[] { Store.Str(doc, f) });

		#endregion

		#region users

		JObject UserView(JObject user, bool withFollowing = false)
		{
			if (user == null)
				return null;
			var id = (string)user["_id"];
			var view = Without(Out(user), "password", "blocked");
			var media = new HashSet<string>(store["media"].Where(m => Store.Str(m, "createdBy") == id).Select(m => (string)m["_id"]));
			var following = store["follows"].Where(f => Store.Str(f, "createdBy") == id && f.Value<bool?>("status") == true).ToList();
			view["uploads"] = media.Count;
			view["plays"] = store["plays"].Count(p => media.Contains(Store.Str(p, "mediaid") ?? ""));
			view["followers"] = store["follows"].Count(f => Store.Str(f, "following") == id && f.Value<bool?>("status") == true);
			view["following"] = following.Count;
			if (withFollowing)
				view["following_users"] = new JArray(following.Select(Out));
			return view;
		}

		object SaveUser(Request r)
		{
			var body = Without(Body(r), UserComputed);
			if (Store.IdOf(body) != null)
				return UserView(Store.Merge(store.Get("users", Store.IdOf(body)) ?? throw new HttpError(404, "No such user", new JObject { ["errors"] = "No such user" }), body));
			var username = Store.Str(body, "username")?.Trim().ToLowerInvariant();
			string error = string.IsNullOrEmpty(username) || string.IsNullOrEmpty(Store.Str(body, "password")) ? "A username and a password are required"
				: store["users"].Any(u => string.Equals(Store.Str(u, "username"), username, StringComparison.OrdinalIgnoreCase)) ? "That username is already taken"
				: store["users"].Count >= userLimit ? "User limit reached" : null;
			if (error != null)
				throw new HttpError(400, error, new JObject { ["errors"] = error });
			body["username"] = username;
			body["status"] = true;
			return UserView(store.Insert("users", Store.Clean(body)));
		}

		object Login(Request r)
		{
			if (r.Segment != "login")
				throw new HttpError(404, "No route POST " + r.Path);
			var username = r.Param("username")?.Trim();
			var user = username == null ? null : store["users"].FirstOrDefault(u => string.Equals(Store.Str(u, "username"), username, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(Store.Str(u, "email"), username, StringComparison.OrdinalIgnoreCase));
			if (user == null || Store.Str(user, "password") == null || Store.Str(user, "password") != r.Param("password"))
				throw new HttpError(401, "Invalid username or password");
			var answer = Answer.Json(new JObject { ["uid"] = user["_id"] });
			answer.Cookie = OpenSession(user);
			return answer;
		}

		/// <summary>A new session for the user: the Set-Cookie value that carries it.</summary>
		string OpenSession(JObject user)
		{
			var sid = Guid.NewGuid().ToString("N");
			sessions[sid] = (string)user["_id"];
			user["lastlogindate"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
			return SessionCookie + "=" + sid + "; Path=/; HttpOnly";
		}

		// Facebook, Google and Twitter are outside services: the stand-in for one signs in only the account named for it by SignInNext,
		// as its user (found by username, else made), with a session, and sends the app on to redirectURL; else it refuses.
		object ProviderSignIn(Request r)
		{
			if (!providerAccounts.Remove(r.Segment, out var account))
				return Answer.Text("<html><body><p>Signing in through " + WebUtility.HtmlEncode(r.Segment) + " is an outside service, not available on this server.</p></body></html>", "text/html; charset=utf-8", 401);
			var user = store["users"].FirstOrDefault(u => string.Equals(Store.Str(u, "username"), Store.Str(account, "username"), StringComparison.OrdinalIgnoreCase));
			if (user == null)
			{
				account["status"] = true;
				user = store.Insert("users", Store.Clean(account));
			}
			return new Answer { Status = 302, Body = new byte[0], Location = r.Param("redirectURL"), Cookie = OpenSession(user) };
		}

		object NicknameInUse(Request r)
		{
			static string Plain(string s) => s?.ToLowerInvariant().Replace(" ", "");
			var wanted = Plain(Store.Str(r.Query, "nickname"));
			return new JObject
			{
				["used"] = !string.IsNullOrEmpty(wanted) && store["users"].Any(u => u != me && Plain(Store.Str(u, "nickname") ?? Store.Str(u, "name")) == wanted)
			};
		}

		object BlockUser(Request r)
		{
			var id = r.Param("id") ?? throw new HttpError(400, "id is required");
			var blocked = r.NeedUser()["blocked"] as JArray ?? (JArray)(me["blocked"] = new JArray());
			if (!blocked.Any(b => (string)b == id))
				blocked.Add(id);
			return new JObject();
		}

		// the SMS service: the code is kept on the user and answered, nothing is sent
		object SendCode(Request r)
		{
			var body = Body(r);
			var user = Found(store.Get("users", Store.IdOf(body) ?? Store.IdOf(me)));
			user["code"] = Random.Shared.Next(0, 1000000).ToString("D6");
			return new JObject { ["_id"] = user["_id"], ["id"] = user["_id"], ["phone"] = body["phone"], ["code"] = user["code"] };
		}

		#endregion

		#region files

		object Upload(Request r)
		{
			var file = r.Parts.FirstOrDefault(p => p.FileName != null) ?? throw new HttpError(400, "A multipart file is expected");
			var original = Store.Str(r.Form, "filename") ?? file.FileName;
			var key = Guid.NewGuid() + Path.GetExtension(original).ToLowerInvariant();
			var type = string.IsNullOrEmpty(file.Type) || file.Type == "application/octet-stream" ? MimeType(key) : file.Type;
			// The bytes are kept only in this process's memory under a new key, not stored in
			// Amazon S3. The answer has the shape of an S3 upload result (Location, Bucket, Key),
			// but its Location points back at this server's /s3 route. Every uploaded file is lost
			// when the process ends.
			blobs[key] = (file.Data, type);
			return new JObject
			{
				["Location"] = "http://" + r.Host + "/s3/" + key, ["Bucket"] = "ixrirex", ["Key"] = key,
				["filename"] = key, ["original"] = original, ["type"] = type, ["size"] = file.Data.Length
			};
		}

		object Download(Request r)
		{
			if (!blobs.TryGetValue(r.Segment, out var blob))
				throw new HttpError(404, "No file " + r.Segment);
			if (Store.Str(r.Query, "type") == "streamlink")
				return Answer.Text("http://" + r.Host + "/s3/" + Uri.EscapeDataString(r.Segment));
			return new Answer { Body = blob.Data, Type = blob.Type };
		}

		static string MimeType(string name)
		{
			switch (Path.GetExtension(name))
			{
				case ".jpg": case ".jpeg": return "image/jpeg";
				case ".png": return "image/png";
				case ".gif": return "image/gif";
				case ".mp3": return "audio/mpeg";
				case ".m4a": return "audio/mp4";
				case ".aac": return "audio/aac";
				case ".wav": return "audio/wav";
				case ".mp4": return "video/mp4";
				case ".mov": return "video/quicktime";
				default: return "application/octet-stream";
			}
		}

		// what the client parses: Width and Height of an image (PNG, JPEG), Duration in seconds of a sound (WAV)
		object FileInfo(Request r)
		{
			var name = Store.Str(r.Query, "filename") ?? "";
			var data = blobs.TryGetValue(name, out var blob) ? blob.Data : throw new HttpError(404, "No file " + name);
			var info = new JObject { ["Size"] = data.Length.ToString(CultureInfo.InvariantCulture) };
			int Big16(int at) => data[at] << 8 | data[at + 1];
			int Little32(int at) => BitConverter.ToInt32(data, at);
			void Size(int width, int height)
			{
				info["Width"] = width.ToString(CultureInfo.InvariantCulture);
				info["Height"] = height.ToString(CultureInfo.InvariantCulture);
			}
			if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
				Size(Big16(16) << 16 | Big16(18), Big16(20) << 16 | Big16(22));
			else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int at = 2; at + 9 < data.Length && data[at] == 0xFF; at += 2 + Big16(at + 2))
				{
					var marker = data[at + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						Size(Big16(at + 7), Big16(at + 5));
						break;
					}
				}
			}
			else if (data.Length > 12 && System.Text.Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && System.Text.Encoding.ASCII.GetString(data, 8, 4) == "WAVE")
			{
				int byteRate = 0;
				for (int at = 12; at + 8 <= data.Length; at += 8 + Little32(at + 4) + (Little32(at + 4) & 1))
				{
					var chunk = System.Text.Encoding.ASCII.GetString(data, at, 4);
					if (chunk == "fmt " && at + 16 <= data.Length)
						byteRate = Little32(at + 16);
					else if (chunk == "data" && byteRate > 0)
					{
						var size = Math.Min((long)(uint)Little32(at + 4), data.Length - at - 8);
						info["Duration"] = ((double)size / byteRate).ToString(CultureInfo.InvariantCulture);
						break;
					}
				}
			}
			return info;
		}

		#endregion

		#region reference data

		/// <summary>The tags of the seed file and those the media carry, each with the count of media tagged within the last days (0: ever).</summary>
		IEnumerable<JObject> Tags(long days)
		{
			var since = days > 0 ? Store.Now() - days * 86400000 : 0;
			var counts = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
			var tags = store["tags"].Select(Out).ToList();
			foreach (var media in Visible())
				foreach (var tag in Texts(media, "tags").Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.TrimStart('#')))
				{
					if (!counts.ContainsKey(tag))
						counts[tag] = 0;
					if ((long?)media["createdDate"] >= since)
						counts[tag]++;
					if (!tags.Any(t => string.Equals(Store.Str(t, "tag"), tag, StringComparison.OrdinalIgnoreCase)))
						tags.Add(new JObject { ["_id"] = tag, ["id"] = tag, ["tag"] = tag });
				}
			foreach (var t in tags)
				t["count"] = counts.TryGetValue(Store.Str(t, "tag") ?? "", out var n) ? n : 0;
			return tags;
		}

		object SaveDevice(Request r)
		{
			var body = Owned(Body(r), "userid");
			var stored = store.Get("devices", Store.IdOf(body)) ?? store["devices"].FirstOrDefault(d => Store.Str(d, "deviceid") != null && Store.Str(d, "deviceid") == Store.Str(body, "deviceid"));
			return Out(stored != null ? Store.Merge(stored, body) : store.Insert("devices", Store.Clean(body)));
		}

		#endregion
	}
}
