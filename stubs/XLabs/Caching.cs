// Stand-in for XLabs: the simple cache (XLabs.Caching, XLabs.Caching.SQLite), kept in memory.
using System.Collections.Concurrent;
using XLabs.Serialization;

namespace XLabs.Caching
{
	public interface ISimpleCache
	{
		T Get<T>(string key);

		bool Set<T>(string key, T value);

		bool Remove(string key);
	}
}

namespace XLabs.Caching.SQLite
{
	/// <summary>Values are stored as JSON through the serializer; the SQLite platform and connection string are accepted but nothing is written to disk.</summary>
	public class SQLiteSimpleCache : ISimpleCache
	{
		readonly ConcurrentDictionary<string, string> store = new ConcurrentDictionary<string, string>();
		readonly IJsonSerializer serializer;

		public SQLiteSimpleCache(object sqlitePlatform, object connectionString, IJsonSerializer serializer)
		{
			this.serializer = serializer;
		}

		public T Get<T>(string key)
		{
			string json;
			return store.TryGetValue(key, out json) ? serializer.DeserializeFromString<T>(json) : default(T);
		}

		public bool Set<T>(string key, T value)
		{
			store[key] = serializer.SerializeToString(value);
			return true;
		}

		public bool Remove(string key)
		{
			string json;
			return store.TryRemove(key, out json);
		}
	}
}
