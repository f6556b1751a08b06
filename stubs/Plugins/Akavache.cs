// Stand-in for Akavache: the BlobCache caches, kept in memory with expiry; objects are stored as JSON (Newtonsoft.Json)
// and every call answers as an IObservable (System.Reactive), so `await` works as with the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
	public interface IBlobCache : IDisposable
	{
		IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null, Type type = null);
		IObservable<byte[]> Get(string key);
		IObservable<IEnumerable<string>> GetAllKeys(Type type = null);
		IObservable<Unit> Invalidate(string key);
	}

	public interface ISecureBlobCache : IBlobCache
	{
	}

	public class InMemoryBlobCache : ISecureBlobCache
	{
		class Entry
		{
			public byte[] Data;
			public Type Type;
			public DateTimeOffset? Expires;
		}

		readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

		Entry Find(string key)
		{
			if (!entries.TryGetValue(key, out var entry))
				return null;
			if (entry.Expires.HasValue && entry.Expires.Value <= DateTimeOffset.Now)
			{
				entries.Remove(key);
				return null;
			}
			return entry;
		}

		public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null, Type type = null)
		{
			lock (entries)
				entries[key] = new Entry { Data = data, Type = type, Expires = absoluteExpiration };
			return Observable.Return(Unit.Default);
		}

		public IObservable<byte[]> Get(string key)
		{
			lock (entries)
			{
				var entry = Find(key);
				return entry == null
					? Observable.Throw<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."))
					: Observable.Return(entry.Data);
			}
		}

		public IObservable<IEnumerable<string>> GetAllKeys(Type type = null)
		{
			lock (entries)
				return Observable.Return(entries.Keys.ToList().Where(k => Find(k) != null && (type == null || entries[k].Type == type)).ToList().AsEnumerable());
		}

		public IObservable<Unit> Invalidate(string key)
		{
			lock (entries)
				entries.Remove(key);
			return Observable.Return(Unit.Default);
		}

		/// <summary>
		/// Disposing changes nothing here, and the cache keeps answering. Akavache's caches instead
		/// throw ObjectDisposedException once disposed.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public static class BlobCache
	{
		public static string ApplicationName { get; set; } = "Akavache";
		public static IBlobCache UserAccount { get; set; } = new InMemoryBlobCache();
		public static ISecureBlobCache Secure { get; set; } = new InMemoryBlobCache();
	}

	public static class BlobCacheExtensions
	{
		static byte[] ToBytes<T>(T value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

		public static IObservable<Unit> InsertObject<T>(this IBlobCache cache, string key, T value, DateTimeOffset? absoluteExpiration = null)
			=> cache.Insert(key, ToBytes(value), absoluteExpiration, typeof(T));

		// The callers also pass a lifetime (TimeSpan) in place of the absolute expiration.
		public static IObservable<Unit> InsertObject<T>(this IBlobCache cache, string key, T value, TimeSpan expiresIn)
			=> cache.InsertObject(key, value, DateTimeOffset.Now + expiresIn);

		public static IObservable<T> GetObject<T>(this IBlobCache cache, string key)
			=> cache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data)));

		public static IObservable<Unit> InvalidateObject<T>(this IBlobCache cache, string key) => cache.Invalidate(key);

		public static IObservable<T> GetOrFetchObject<T>(this IBlobCache cache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
			=> Observable.StartAsync(async () =>
			{
				try
				{
					return await cache.GetObject<T>(key);
				}
				catch (KeyNotFoundException)
				{
				}
				var value = await fetchFunc();
				await cache.InsertObject(key, value, absoluteExpiration);
				return value;
			});

		public static IObservable<byte[]> DownloadUrl(this IBlobCache cache, string url, IDictionary<string, string> headers = null, bool fetchAlways = false, DateTimeOffset? absoluteExpiration = null)
			=> Observable.StartAsync(async () =>
			{
				if (!fetchAlways)
				{
					try
					{
						return await cache.Get(url);
					}
					catch (KeyNotFoundException)
					{
					}
				}
				using (var client = new HttpClient())
				using (var request = new HttpRequestMessage(HttpMethod.Get, url))
				{
					foreach (var header in headers ?? new Dictionary<string, string>())
						request.Headers.TryAddWithoutValidation(header.Key, header.Value);
					var response = await client.SendAsync(request);
					response.EnsureSuccessStatusCode();
					var data = await response.Content.ReadAsByteArrayAsync();
					await cache.Insert(url, data, absoluteExpiration);
					return data;
				}
			});
	}
}
