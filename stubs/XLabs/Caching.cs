// Stand-in for XLabs: the simple cache (XLabs.Caching, XLabs.Caching.SQLite); the app registers one but never reads or writes it.
using XLabs.Serialization;

namespace XLabs.Caching
{
	public interface ISimpleCache
	{
	}
}

namespace XLabs.Caching.SQLite
{
	/// <summary>The SQLite platform and connection string are accepted and the serializer kept; nothing is stored.</summary>
	public class SQLiteSimpleCache : ISimpleCache
	{
		readonly IJsonSerializer serializer;

		public SQLiteSimpleCache(object sqlitePlatform, object connectionString, IJsonSerializer serializer)
		{
			this.serializer = serializer;
		}
	}
}
