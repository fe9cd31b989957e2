/*
 * Sends every media-base call as a plain HTTP request with JSON. Each public method builds a path
 * under the base address fixed in the constructor, with query values escaped or a body assembled
 * from separately serialized values, and passes it to Get or Post, which both end in Send. Send
 * reads the answer into the requested Response type, and Check or Data rejects a non-zero status
 * before any data reaches the caller. GetTrack maps the not-found code to null, and Ping turns
 * every failure into false; other calls let errors propagate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using MediaBase.Core.Entities;
using Telvevio.Core;
using Telvevio.Core.Entities;

namespace MediaBase.Core
{
	/// <summary>
	/// Клиент медиабазы. Обращается к сервисам /server, /track, /filter и /directory по адресу
	/// MediaServerUri по шаблонам URI контрактов из MediaBase.Core.Endpoints (JSON). Запросы
	/// выполняются напрямую по HTTP: WCF-клиент Mono не передаёт критерии фильтрации в строке
	/// запроса и массивы в теле POST. Код статуса ответа, отличный от 0, поднимается как
	/// <see cref="MediaBaseException"/>.
	/// </summary>
	public class MediaBaseClient : ServiceClientBase, IMediaBaseClient
	{
		/// <summary>
		/// Timeouts are in seconds. Send multiplies them by 1000, so 180 gives 180000 ms for both
		/// the response limit and the read/write limit.
		/// </summary>
		private const int DefaultTimeout = 180;
		private const int PingTimeout = 5;

		private readonly string _uri;

		/// <summary>
		/// Создаёт клиент медиабазы.
		/// </summary>
		/// <param name="uri">Uri подключения к серверу медиабазы.</param>
		public MediaBaseClient(string uri)
		{
			if (string.IsNullOrWhiteSpace(uri))
			{
				throw new ArgumentException("Не задан URI подключения к веб-сервису");
			}

			// new Uri rejects text that is not an absolute URI. The trailing slash is cut so that
			// paths beginning with / join the base address with a single slash.
			_uri = new Uri(uri.Trim()).ToString().TrimEnd('/');
		}

		#region Server

		public bool Ping()
		{
			try
			{
				// Uses the short 5-second timeout. Any failure, whether a network error, a
				// disposed client or a non-zero status, makes the answer false instead of an
				// exception.
				return Get<Response>("/server/ping", PingTimeout).Status.Code == 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void StartMaintenance(MaintenanceOptions options)
		{
			Check(Post<Response>("/server/maintenance/start", Json(options)));
		}

		public void StopMaintenance()
		{
			Check(Get<Response>("/server/maintenance/stop"));
		}

		public MaintenanceStatus GetMaintenanceStatus()
		{
			return Data(Get<DataResponse<MaintenanceStatus>>("/server/maintenance/status"));
		}

		#endregion

		#region Directory

		public IEnumerable<string> GetDirectoryNames()
		{
			return Data(Get<DataResponse<string[]>>("/directory/names"));
		}

		public IEnumerable<string> GetDirectoryItems(string name)
		{
			return Data(Get<DataResponse<string[]>>("/directory/items?name=" + Escape(name)));
		}

		public void AddDirectoryItems(string name, IEnumerable<string> items)
		{
			// The items travel in the body as {"items":[...]}, while the directory name goes into
			// the escaped query. A null items sequence stays null through ToArray.
			var reply = Post<AddItemsReply>("/directory/add?name=" + Escape(name), "{\"items\":" + Json(ToArray(items)) + "}");
			// The status comes wrapped in an object whose AddItemsResult member holds it, which is
			// what the private reply classes below model.
			Check(reply.AddItemsResult);
		}

		public void RemoveDirectoryItems(string name, IEnumerable<string> items)
		{
			var reply = Post<RemoveItemsReply>("/directory/remove?name=" + Escape(name), "{\"items\":" + Json(ToArray(items)) + "}");
			Check(reply.RemoveItemsResult);
		}

		#endregion

		#region Filter

		public FilterData GetFilterData(FilterCriteria criteria)
		{
			return Data(Get<DataResponse<FilterData>>("/filter/data?criteria=" + Criteria(criteria)));
		}

		public int Count(FilterCriteria criteria)
		{
			return Data(Get<DataResponse<int>>("/filter/count?criteria=" + Criteria(criteria)));
		}

		public TrackInfo[] Filter(FilterCriteria criteria)
		{
			return Data(Get<DataResponse<TrackInfo[]>>("/filter/tracks?criteria=" + Criteria(criteria)));
		}

		#endregion

		#region Track

		/// <summary>
		/// Возвращает трек по идентификатору или null, если трека нет в медиабазе.
		/// </summary>
		public TrackInfo GetTrack(Guid id)
		{
			var reply = Get<DataResponse<TrackInfo>>("/track/get?id=" + id);
			// The not-found code is answered with null before Data is reached, because Data would
			// otherwise throw for this non-zero status.
			if (reply.Status.Code == (int)MediaBaseError.TrackNotFound)
			{
				return null;
			}

			return Data(reply);
		}

		/// <summary>
		/// Возвращает треки с заданными идентификаторами; отсутствующих в медиабазе в списке нет.
		/// </summary>
		public TrackInfo[] GetTracks(Guid[] ids)
		{
			return Data(Post<DataResponse<TrackInfo[]>>("/track/list", Json(ids)));
		}

		public TrackInfo Add(TrackInfo trackInfo, byte[] data, bool force)
		{
			// Each value is serialized on its own by Json and spliced into one object with the
			// members track, data and force.
			var body = "{\"track\":" + Json(trackInfo) + ",\"data\":" + Json(data) + ",\"force\":" + Json(force) + "}";
			return Data(Post<AddReply>("/track/add", body).AddResult);
		}

		public Guid AddByPartial(TrackInfo trackInfo)
		{
			var body = "{\"track\":" + Json(trackInfo) + ",\"clientId\":null}";
			return Data(Post<DataResponse<Guid>>("/track/addbypartial", body));
		}

		public void Upload(Guid id, byte[] data)
		{
			// The track bytes are sent as one JSON string of Base64 text, and the id is part of
			// the path.
			Check(Post<Response>("/track/upload/" + id, Json(Convert.ToBase64String(data))));
		}

		public void Update(TrackInfo trackInfo)
		{
			Check(Post<Response>("/track/update", Json(trackInfo)));
		}

		public void Remove(TrackInfo trackInfo)
		{
			Check(Get<Response>("/track/remove?id=" + trackInfo.Id));
		}

		public TrackInfo[] Find(TrackInfo trackInfo, bool isLazy)
		{
			var body = "{\"trackInfo\":" + Json(trackInfo) + ",\"isLazy\":" + Json(isLazy) + "}";
			return Data(Post<DataResponse<TrackInfo[]>>("/track/findduplicate", body));
		}

		public Stream Download(TrackInfo trackInfo)
		{
			// The whole track is read into memory and handed back as a MemoryStream. The block
			// overload below fetches only a slice, chosen by offset and count.
			return new MemoryStream(Data(Get<DataResponse<byte[]>>("/track/download?id=" + trackInfo.Id)));
		}

		public byte[] Download(TrackInfo track, int offset, int count)
		{
			return Data(Get<DataResponse<byte[]>>(string.Format("/track/download/block?id={0}&offset={1}&count={2}", track.Id, offset, count)));
		}

		#endregion

		#region HTTP

		[DataContract]
		private class AddReply
		{
			[DataMember]
			public DataResponse<TrackInfo> AddResult { get; set; }
		}

		[DataContract]
		private class AddItemsReply
		{
			[DataMember]
			public Response AddItemsResult { get; set; }
		}

		[DataContract]
		private class RemoveItemsReply
		{
			[DataMember]
			public Response RemoveItemsResult { get; set; }
		}

		private static void Check(Response response)
		{
			if (response.Status.Code != 0)
			{
				throw new MediaBaseException((MediaBaseError)response.Status.Code, response.Status.Message);
			}
		}

		private static T Data<T>(DataResponse<T> response)
		{
			Check(response);
			return response.Data;
		}

		private static string[] ToArray(IEnumerable<string> items)
		{
			return items == null ? null : items.ToArray();
		}

		/// <summary>
		/// Null becomes an empty string, then reserved characters are percent-encoded; for example,
		/// "a b&amp;c" gives "a%20b%26c".
		/// </summary>
		private static string Escape(string value)
		{
			return Uri.EscapeDataString(value ?? string.Empty);
		}

		private static string Criteria(FilterCriteria criteria)
		{
			// Uses whatever TypeConverter is registered for FilterCriteria, in invariant culture,
			// and escapes the resulting text for the query.
			return Escape(TypeDescriptor.GetConverter(typeof(FilterCriteria)).ConvertToInvariantString(criteria));
		}

		private static string Json<T>(T value)
		{
			using (var stream = new MemoryStream())
			{
				// The serializer is built for the static type T, so a value is written with T's
				// data contract even when its runtime type differs.
				new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private T Get<T>(string path, int timeout = DefaultTimeout)
		{
			return Send<T>("GET", path, null, timeout);
		}

		private T Post<T>(string path, string body)
		{
			return Send<T>("POST", path, body, DefaultTimeout);
		}

		private T Send<T>(string method, string path, string body, int timeout)
		{
			ThrowIfDisposed();

			var request = (HttpWebRequest)WebRequest.Create(_uri + path);
			request.Method = method;
			request.Accept = "application/json";
			request.Timeout = timeout * 1000;
			request.ReadWriteTimeout = timeout * 1000;

			if (body != null)
			{
				// ContentLength must be the byte count, not the character count: "Трек" has 4
				// characters but 8 UTF-8 bytes.
				var bytes = Encoding.UTF8.GetBytes(body);
				request.ContentType = "application/json; charset=utf-8";
				request.ContentLength = bytes.Length;
				using (var stream = request.GetRequestStream())
				{
					stream.Write(bytes, 0, bytes.Length);
				}
			}

			// GetResponse throws WebException for HTTP error statuses, so only a successful answer
			// reaches the deserializer. Both the response and its stream are disposed after
			// reading.
			using (var response = request.GetResponse())
			using (var stream = response.GetResponseStream())
			{
				return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
			}
		}

		#endregion
	}
}
