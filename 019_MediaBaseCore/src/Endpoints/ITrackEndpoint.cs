using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using Telvevio.Core.Entities;
using MediaBase.Core.Entities;

namespace MediaBase.Core.Endpoints
{
    /// <summary>
    /// Web contract for track storage, quotas and downloads. Track data can arrive three ways: as a
    /// JSON byte array (add, addby), as a base64 string (addby2), or in two steps (addbypartial
    /// returns the new id, then upload/{id} posts the data as a string). The two Download overloads
    /// are told apart by the Name "DownloadBlocks". In DownloadByClientId, clientId is a path
    /// segment, so it is bound as a string.
    /// </summary>
    [ServiceContract]
    public interface ITrackEndpoint : IDisposable
    {
        /// <summary>
        /// Returns current client disk usage
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/limit?clientid={clientId}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<ClientLimit> GetClientLimit(Guid clientId);

        /// <summary>
        /// Возвращает трек по идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор трека.</param>
        /// <returns>Параметры трека.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/get?id={id}",
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<TrackInfo> GetTrack(Guid id);

        /// <summary>
        /// Возвращает список треков с заданными идентификаторами.
        /// </summary>
        /// <param name="ids">Идентификаторы треков.</param>
        /// <returns>Список треков.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/list",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<TrackInfo[]> GetTracks(Guid[] ids);

        /// <summary>
        /// Возвращает список треков.
        /// </summary>
        /// <param name="ids">Список идентификаторов треков.</param>
        /// <param name="fields">Возвращаемые поля</param>
        /// <returns>Список треков с заданными полями.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/list/compact",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        DataResponse<TrackInfo[]> GetTracksCompact(Guid[] ids, string[] fields);

        /// <summary>
        /// Returns tracks with the specified Filename
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "/find?filename={filename}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<TrackInfo[]> GetTracksWithFileName(string filename);

        /// <summary>
        /// Добавляет трек в систему.
        /// </summary>
        /// <param name="track">Параметры добавляемого трека.</param>
        /// <param name="data">Данные трека</param>
        /// <param name="force">Признак игнорирования наличия дубликатов в системе</param>
        /// <returns>Параметры добавленного трека.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/add",
            BodyStyle = WebMessageBodyStyle.Wrapped,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<TrackInfo> Add(TrackInfo track, byte[] data, bool force);

        /// <summary>
        /// Добавляет трек в систему с привязкой клиента.
        /// </summary>
        /// <param name="track">Параметры добавляемого трека.</param>
        /// <param name="data">Данные трека</param>
        /// <param name="force">Признак игнорирования наличия дубликатов в системе</param>
        /// <param name="clientId">Идентификатор пользователя</param>
        /// <returns>Параметры добавленного трека.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/addby",
            BodyStyle = WebMessageBodyStyle.Wrapped,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<TrackInfo> AddByClientId(TrackInfo track, byte[] data, bool force, Guid? clientId = null);

        /// <summary>
        /// Adds the track id.
        /// </summary>
        /// <param name="track">Параметры добавляемого трека.</param>
        /// <param name="clientId">Идентификатор пользователя.</param>
        /// <returns>New track Id</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/addbypartial",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<Guid> AddByClientIdWithPartial(TrackInfo track, Guid? clientId = null);

        /// <summary>
        /// Uploads the track data.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="data">The data.</param>
        /// <returns>Response.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/upload/{id}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        Response Upload(string id, string data);

        /// <summary>
        /// Adds the track id with base64.
        /// </summary>
        /// <param name="track">The track.</param>
        /// <param name="data">The data in base64.</param>
        /// <param name="force">if set to <c>true</c> [force].</param>
        /// <param name="clientId">The client id.</param>
        /// <returns>DataResponse{TrackInfo}.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/addby2",
            BodyStyle = WebMessageBodyStyle.Wrapped,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<TrackInfo> AddByClientIdWithDataBase64(TrackInfo track, string data, bool force, Guid? clientId = null);

        /// <summary>
        /// Обновляет параметры трека.
        /// </summary>
        /// <param name="trackInfo">Обновляемый трек.</param>
        /// <remarks>Обновляются только параметры трека, данные трека не меняются.</remarks>
        /// <returns>Результат обновления.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/update",
            ResponseFormat = WebMessageFormat.Json)]
        Response Update(TrackInfo trackInfo);

        /// <summary>
        /// Удаляет трек.
        /// </summary>
        /// <param name="id">Идентификатор трека.</param>
        /// <returns>Результат удаления.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/remove?id={id}",
            ResponseFormat = WebMessageFormat.Json)]
        Response Remove(Guid id);

        /// <summary>
        /// Выполняет поиск треков, с использованием алгоритма нечеткого сравнения треков.
        /// </summary>
        /// <param name="trackInfo">Данные трека.</param>
        /// <param name="isLazy">Признак выполнения нечеткого поиска.</param>
        /// <returns>Список найденных треков.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/findduplicate",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        DataResponse<TrackInfo[]> Find(TrackInfo trackInfo, bool isLazy);

        /// <summary>
        /// Выполняет скачивание трека.
        /// </summary>
        /// <param name="id">Идентификатор трека.</param>
        /// <returns>Данные трека.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/download?id={id}",
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<byte[]> Download(Guid id);

        /// <summary>
        /// Выполняет скачивание трека для заданного клиента.
        /// </summary>
        /// <param name="id">Идентификатор трека.</param>
        /// <param name="clientId">Client Id</param>
        /// <returns>Данные трека.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/downloadby/{clientId}?id={id}",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        DataResponse<byte[]> DownloadByClientId(Guid id, string clientId);

        /// <summary>
        /// Выполняет скачивание трека.
        /// </summary>
        /// <param name="id">Идентификатор трека.</param>
        /// <param name="offset">Смешение для скачивания байтов.</param>
        /// <param name="count">Число скачиваемых байтов.</param>
        /// <returns>Данные трека.</returns>
        [OperationContract(Name = "DownloadBlocks")]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/download/block?id={id}&offset={offset}&count={count}",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        DataResponse<byte[]> Download(Guid id, int offset, int count);
    }
}
