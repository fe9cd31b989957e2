using System.ServiceModel;
using System.ServiceModel.Web;
using Telvevio.Core.Entities;
using MediaBase.Core.Entities;

namespace MediaBase.Core.Endpoints
{
    /// <summary>
    /// Web contract for server health and maintenance. StartMaintenance takes MaintenanceOptions
    /// from a POST body, while stop and status are plain GETs.
    /// </summary>
    [ServiceContract]
    public interface IServerEndpoint
    {
        /// <summary>
        /// Выполняет проверку доступности сервера.
        /// </summary>
        /// <returns>Возвращает код успешного выполнения если сервер доступен.</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/ping", ResponseFormat = WebMessageFormat.Json)]
        Response Ping();

        /// <summary>
        /// Запускает процесс технического обслуживания.
        /// </summary>
        /// <param name="options">Параметры обслуживания.</param>
        /// <returns>Результат запуска процесса технического обслуживания.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/maintenance/start", ResponseFormat = WebMessageFormat.Json)]
        Response StartMaintenance(MaintenanceOptions options);

        /// <summary>
        /// Останавливает процесс технического обслуживания.
        /// </summary>
        /// <returns>Результат остановки процесса технического обслуживания.</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/maintenance/stop", ResponseFormat = WebMessageFormat.Json)]
        Response StopMaintenance();

        /// <summary>
        /// Возвращает текущий статус процесса технического обслуживания.
        /// </summary>
        /// <returns>Статус процесса технического обслуживания.</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/maintenance/status", ResponseFormat = WebMessageFormat.Json)]
        DataResponse<MaintenanceStatus> GetMaintenanceStatus();
    }
}
