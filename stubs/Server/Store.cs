// Stand-in for the app's backend server (not part of this repository): the in-memory document store and its Mongo-style queries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace IXRIREX.Server
{
	/// <summary>Named collections of JSON documents, each with a Mongo-like "_id". Callers hold the store's lock.</summary>
	public class Store
	{
		readonly Dictionary<string, List<JObject>> collections = new Dictionary<string, List<JObject>>();
		static readonly byte[] machine = Guid.NewGuid().ToByteArray();
		static int counter = Environment.TickCount;

		public List<JObject> this[string name]
		{
			get
			{
				if (!collections.TryGetValue(name, out var list))
					collections[name] = list = new List<JObject>();
				return list;
			}
		}

		/// <summary>24 hex characters like a Mongo ObjectId: seconds, 5 bytes of this process, a counter.</summary>
		public static string NewId()
		{
			var seconds = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			var count = (uint)Interlocked.Increment(ref counter) & 0xFFFFFF;
			return seconds.ToString("x8") + Convert.ToHexString(machine, 0, 5).ToLowerInvariant() + count.ToString("x6");
		}

		public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

		public static string IdOf(JObject doc) => new[] { Str(doc, "_id"), Str(doc, "id") }.FirstOrDefault(id => !string.IsNullOrWhiteSpace(id));

		public static string Str(JObject doc, string key)
		{
			var token = doc?[key];
			return token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Object || token.Type == JTokenType.Array ? null : (string)token;
		}

		public JObject Get(string collection, string id) =>
			id == null ? null : this[collection].FirstOrDefault(d => string.Equals((string)d["_id"], id, StringComparison.OrdinalIgnoreCase));

		public JObject Insert(string collection, JObject doc)
		{
			doc.Remove("id");
			doc["_id"] = NewId();
			doc["createdDate"] = doc["lastModifiedDate"] = Now();
			this[collection].Add(doc);
			return doc;
		}

		/// <summary>Writes the given fields (nulls skipped) over the stored document.</summary>
		public static JObject Merge(JObject stored, JObject changes)
		{
			foreach (var p in changes.Properties())
				if (p.Name != "_id" && p.Name != "id" && p.Value.Type != JTokenType.Null)
					stored[p.Name] = p.Value.DeepClone();
			stored["lastModifiedDate"] = Now();
			return stored;
		}

		/// <summary>Updates the document named by the body's "_id"/"id", or inserts the body as a new one.</summary>
		public JObject Upsert(string collection, JObject body)
		{
			var stored = Get(collection, IdOf(body));
			return stored != null ? Merge(stored, body) : Insert(collection, Clean(body));
		}

		public JObject Remove(string collection, string id)
		{
			var doc = Get(collection, id);
			if (doc != null)
				this[collection].Remove(doc);
			return doc;
		}

		/// <summary>A copy without null fields.</summary>
		public static JObject Clean(JObject body)
		{
			var copy = new JObject();
			foreach (var p in body.Properties())
				if (p.Value.Type != JTokenType.Null)
					copy[p.Name] = p.Value.DeepClone();
			return copy;
		}
	}

	/// <summary>The Mongo-style JSON queries the client sends: equality on fields, "$sort", "limit"/"$limit", "skip"/"$skip".</summary>
	public static class Query
	{
		// keys that steer the query (or the route) rather than filter on a field
		static readonly HashSet<string> Steering = new HashSet<string>
		{
			"limit", "$limit", "skip", "$skip", "$sort", "$populate", "$populate_select", "project", "search", "size", "days", "hasItems", "type", "bkt", "site", "redirectURL"
		};

		public static IEnumerable<JObject> Find(IEnumerable<JObject> docs, JObject query, string defaultSort = null)
		{
			query = query ?? new JObject();
			var found = docs.Where(d => Matches(d, query));
			var sort = query["$sort"] as JObject;
			if (sort == null && defaultSort != null)
				sort = new JObject { [defaultSort.TrimStart('-')] = defaultSort.StartsWith("-") ? -1 : 1 };
			if (sort != null)
			{
				IOrderedEnumerable<JObject> ordered = null;
				foreach (var key in sort.Properties())
				{
					var descending = (double)key.Value < 0;
					Func<JObject, JToken> field = d => Field(d, key.Name);
					ordered = ordered == null
						? (descending ? found.OrderByDescending(field, Comparer) : found.OrderBy(field, Comparer))
						: (descending ? ordered.ThenByDescending(field, Comparer) : ordered.ThenBy(field, Comparer));
				}
				if (ordered != null)
					found = ordered;
			}
			var skip = Number(query["skip"] ?? query["$skip"]);
			var limit = Number(query["limit"] ?? query["$limit"]);
			if (skip > 0)
				found = found.Skip((int)skip);
			if (limit > 0)
				found = found.Take((int)limit);
			return found.ToList();
		}

		public static long Number(JToken token) =>
			token != null && long.TryParse(token.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;

		public static bool Matches(JObject doc, JObject query)
		{
			foreach (var p in query.Properties())
			{
				if (Steering.Contains(p.Name) || p.Value.Type == JTokenType.Null)
					continue;
				var name = p.Name == "id" ? "_id" : p.Name;
				if (!ValueMatches(Field(doc, name), p.Value))
					return false;
			}
			return true;
		}

		// a false or 0 in the query also matches a field that is absent (the client sends whole objects with their defaults)
		static bool ValueMatches(JToken field, JToken wanted)
		{
			if (field is JArray array)
				return array.Any(item => ValueMatches(item, wanted));
			if (field == null || field.Type == JTokenType.Null)
				return IsFalsy(wanted);
			if (wanted.Type == JTokenType.Object || wanted.Type == JTokenType.Array || field.Type == JTokenType.Object)
				return JToken.DeepEquals(field, wanted);
			return string.Equals(Text(field), Text(wanted), StringComparison.OrdinalIgnoreCase) || (IsFalsy(wanted) && IsFalsy(field));
		}

		static bool IsFalsy(JToken t) =>
			t.Type == JTokenType.Boolean && !(bool)t || (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) && (double)t == 0;

		static string Text(JToken t) => t is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : t.ToString();

		/// <summary>A field by name or dotted path.</summary>
		public static JToken Field(JObject doc, string path)
		{
			JToken current = doc;
			foreach (var part in path.Split('.'))
			{
				current = (current as JObject)?[part];
				if (current == null)
					return null;
			}
			return current;
		}

		static readonly Comparer<JToken> Comparer = Comparer<JToken>.Create((a, b) =>
		{
			bool aNull = a == null || a.Type == JTokenType.Null, bNull = b == null || b.Type == JTokenType.Null;
			if (aNull || bNull)
				return aNull == bNull ? 0 : aNull ? -1 : 1;
			if ((a.Type == JTokenType.Integer || a.Type == JTokenType.Float) && (b.Type == JTokenType.Integer || b.Type == JTokenType.Float))
				return ((double)a).CompareTo((double)b);
			return string.Compare(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
		});

		/// <summary>Case-insensitive "contains" of the criteria in any of the given texts.</summary>
		public static bool Mentions(string criteria, IEnumerable<string> texts) =>
			!string.IsNullOrWhiteSpace(criteria) && texts.Any(t => t != null && t.IndexOf(criteria.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
	}
}
