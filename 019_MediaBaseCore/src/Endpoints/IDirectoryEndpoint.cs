using System.ServiceModel;
using System.ServiceModel.Web;
using MediaBase.Core.Entities;
using Telvevio.Core.Entities;
using Telvevio.Core.PagedLists;

namespace MediaBase.Core.Endpoints
{
    /// <summary>
    /// Web contract for lookup lists ("directories"). Each operation returns a Response or
    /// DataResponse wrapper rather than throwing, so failures show up as MediaBaseError codes.
    /// GetItems is overloaded, so each overload carries a distinct OperationContract Name; WCF
    /// rejects two operations with the same name in one contract. The paged overload's template
    /// "/{name}" sits at the root, so a directory literally named "names", "items", "add" or
    /// "remove" is routed to those fixed templates rather than the paged one. AddItems and
    /// RemoveItems use the Wrapped body style, so the JSON body must be an object with an "items"
    /// member, while name is taken from the query string.
    /// </summary>
    [ServiceContract]
    public interface IDirectoryEndpoint
    {
        /// <summary>
        /// Возвращает список имен справочников.
        /// </summary>
        /// <returns>Список имен справочников.</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/names", ResponseFormat = WebMessageFormat.Json)]
        DataResponse<string[]> GetNames();

        /// <summary>
        /// Возвращает элементы справочника.
        /// </summary>
        /// <param name="name">Имя справочника.</param>
        /// <returns>Элементы справочника.</returns>
        [OperationContract(Name = "GetItems")]
        [WebInvoke(Method = "GET", UriTemplate = "/items?name={name}", ResponseFormat = WebMessageFormat.Json)]
        DataResponse<string[]> GetItems(string name);

        /// <summary>
        /// Возвращает страницу с элементами справочника.
        /// </summary>
        /// <param name="name">Имя справочника.</param>
        /// <param name="page">Номер страницы.</param>
        /// <param name="size">Размер страницы.</param>
        /// <returns>Список элементов справочника.</returns>
        [OperationContract(Name = "GetPagedItems")]
        [WebInvoke(Method = "GET", UriTemplate = "/{name}?page={page}&size={size}", ResponseFormat = WebMessageFormat.Json)]
        DataResponse<PagedList<string>> GetItems(string name, int page, int size);

        /// <summary>
        /// Выполняет добавление элементов в справочник.
        /// </summary>
        /// <param name="name">Имя справочника.</param>
        /// <param name="items">Элементы для добавления.</param>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/add?name={name}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        Response AddItems(string name, string[] items);

        /// <summary>
        /// Выполняет удаление элементов из справочника.
        /// </summary>
        /// <param name="name">Имя справочника.</param>
        /// <param name="items">Список элементов на удаление.</param>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/remove?name={name}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        Response RemoveItems(string name, string[] items);
    }
}
