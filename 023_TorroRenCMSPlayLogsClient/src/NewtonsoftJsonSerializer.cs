/*
 * Adapts one Newtonsoft.Json JsonSerializer to RestSharp's IRestSerializer. Objects and parameter
 * values are written out as JSON text, and response content is read back into the requested type.
 */
using System.IO;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serialization;
using RestSharp.Serializers;

namespace TorroRen.CMS.PlayLogsClient
{
	/// <summary>
	/// RestSharp (de)serializer over Newtonsoft.Json, registered by CPlayLogsClient for application/json answers of
	/// the play-logs server.
	/// </summary>
	public class NewtonsoftJsonSerializer : IRestSerializer
	{
		/// <summary>
		/// A shared instance with a default-settings JsonSerializer; every user of Default works
		/// with the same serializer object.
		/// </summary>
		public static readonly NewtonsoftJsonSerializer Default = new NewtonsoftJsonSerializer(new JsonSerializer());

		private readonly JsonSerializer _serializer;

		public NewtonsoftJsonSerializer(JsonSerializer serializer)
		{
			_serializer = serializer;
		}

		public string ContentType { get; set; } = "application/json";

		public string[] SupportedContentTypes { get; } = { "application/json", "text/json" };

		public DataFormat DataFormat { get; } = DataFormat.Json;

		public string Serialize(object obj)
		{
			using (var writer = new StringWriter())
			{
				_serializer.Serialize(writer, obj);
				return writer.ToString();
			}
		}

		/// <summary>
		/// Only the parameter's Value is serialized; its name and type are not part of the text.
		/// </summary>
		public string Serialize(Parameter parameter)
		{
			return Serialize(parameter.Value);
		}

		public T Deserialize<T>(IRestResponse response)
		{
			using (var reader = new JsonTextReader(new StringReader(response.Content)))
			{
				return _serializer.Deserialize<T>(reader);
			}
		}
	}
}
