using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using Telvevio.Core.Entities;
using MediaBase.Core.Entities;
using Telvevio.Core.PagedLists;

namespace MediaBase.Core.Endpoints
{
    /// <summary>
    /// Web contract for filtering and counting tracks. The GET operations take FilterCriteria from
    /// the query string, so the host must be able to convert that string into a FilterCriteria. The
    /// overloads are kept apart by their Name values. FilterByClientId is a POST whose
    /// WrappedRequest body carries criteria and clientId, while page, size, sortField and order
    /// come from the URI.
    /// </summary>
    [ServiceContract]
    public interface IFilterEndpoint : IDisposable
    {
        /// <summary>
        /// Выполняет фильтрацию треков.
        /// </summary>
        /// <param name="criteria">Критерий фильтрации треков.</param>
        /// <returns> Список треков удовлетворяющих условию фильтрации.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/tracks?criteria={criteria}",
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<TrackInfo[]> Filter(FilterCriteria criteria);

        /// <summary>
        /// Выполняет постраничную фильтрацию треков.
        /// </summary>
        /// <param name="criteria"> Критерий фильтрации треков. </param>
        /// <param name="page"> Номер страницы. </param>
        /// <param name="size"> Размер страницы. </param>
        /// <returns> Страница со списком треков удовлетворяющих условию фильтрации.</returns>
        [OperationContract(Name = "PagedFilter")]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/paged?criteria={criteria}&page={page}&size={size}",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        DataResponse<PagedList<TrackInfo>> Filter(FilterCriteria criteria, int page, int size);

        /// <summary>
        /// Выполняет постраничную фильтрацию треков.
        /// </summary>
        /// <param name="criteria"> Критерий фильтрации треков. </param>
        /// <param name="page"> Номер страницы. </param>
        /// <param name="size"> Размер страницы. </param>
        /// <param name="clientId">Client UUID</param>
        /// <returns> Страница со списком треков удовлетворяющих условию фильтрации.</returns>
        [OperationContract(Name = "PagedFilterBy")]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/pagedby?page={page}&size={size}&sortField={sortField}&order={order}",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        DataResponse<PagedList<TrackInfo>> FilterByClientId(FilterCriteria criteria, int page, int size, Guid? clientId, string sortField, string order);

        /// <summary>
        /// Возвращает список данных необходимых для фильтрации.
        /// </summary>
        /// <param name="criteria"> Параметры фильтрации </param>
        /// <returns> Список данных необходимых для фильтрации </returns>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/data?criteria={criteria}",
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<FilterData> GetFilterData(FilterCriteria criteria);

        /// <summary>
        /// Возвращает количество треков, удовлетворяющих заданным условиям поиска.
        /// </summary>
        /// <param name="criteria">Критерий фильтрации треков.</param>
        /// <returns>Количество выбранных треков.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/count?criteria={criteria}",
            ResponseFormat = WebMessageFormat.Json)]
        DataResponse<int> Count(FilterCriteria criteria);
    }
}
