// Stand-in for XLabs: the JSON serializer (XLabs.Serialization, XLabs.Serialization.ServiceStack), handed on to Newtonsoft.Json.
using System.Reflection;
using System.Text;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace XLabs.Serialization
{
	public interface IJsonSerializer
	{
		/// <summary>The encoding is the one the text will be sent in; it does not change the JSON.</summary>
		string SerializeToString<T>(T obj, Encoding encoding = null);

		T DeserializeFromString<T>(string data, Encoding encoding = null);
	}
}

namespace XLabs.Serialization.ServiceStack
{
	/// <summary>The ServiceStack-named serializer: Newtonsoft.Json with ServiceStack's habits (nulls left out, [DataMember(Name)] honoured).</summary>
	public class JsonSerializer : IJsonSerializer
	{
		static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new DataMemberNameResolver(),
			NullValueHandling = NullValueHandling.Ignore
		};

		public string SerializeToString<T>(T obj, Encoding encoding = null)
		{
			return JsonConvert.SerializeObject(obj, Settings);
		}

		public T DeserializeFromString<T>(string data, Encoding encoding = null)
		{
			return string.IsNullOrEmpty(data) ? default(T) : JsonConvert.DeserializeObject<T>(data, Settings);
		}

		/// <summary>Newtonsoft reads [DataMember(Name)] only inside a [DataContract]; this reads it on any member.</summary>
		class DataMemberNameResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var property = base.CreateProperty(member, memberSerialization);
				var dataMember = member.GetCustomAttribute<DataMemberAttribute>();
				if (dataMember != null && dataMember.Name != null && member.GetCustomAttribute<JsonPropertyAttribute>() == null)
					property.PropertyName = dataMember.Name;
				return property;
			}
		}
	}
}
