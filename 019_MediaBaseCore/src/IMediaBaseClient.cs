using System;
using System.Collections.Generic;
using System.IO;
using MediaBase.Core.Entities;

namespace MediaBase.Core
{
    /// <summary>
    /// Client-side view of the server that hides the web endpoints behind plain return values.
    /// Callers own the instance and dispose it. Add sends the whole file in one call. AddByPartial
    /// returns a track id, and Upload then sends that track's data under that id. The Download
    /// overload that takes an offset and count reads one block of the track. Stream Download
    /// returns the track as a stream, which the caller is expected to close.
    /// </summary>
    public interface IMediaBaseClient : IDisposable
    {
        /// <summary>
        /// Выполняет проверку доступности сервера.
        /// </summary>
        /// <returns>Возвращает истину, если сервер доступен.</returns>
        bool Ping();

        /// <summary>
        /// Возвращает список имен справочников сервера.
        /// </summary>
        /// <returns>Список имен справочников сервера.</returns>
        IEnumerable<string> GetDirectoryNames();

        /// <summary>
        /// Возвращает элементы справочника.
        /// </summary>
        /// <param name="name">Имя справочника.</param>
        /// <returns>Элементы справочника.</returns>
        IEnumerable<string> GetDirectoryItems(string name);

        /// <summary>
        /// Выполняет добавление элементов в справочник.
        /// </summary>
        /// <param name="name">Имя справочника.</param>
        /// <param name="items">Элементы для добавления.</param>
        void AddDirectoryItems(string name, IEnumerable<string> items);

        /// <summary>
        /// Выполняет удаление элементов из справочника.
        /// </summary>
        /// <param name="name">Имя справочника.</param>
        /// <param name="items">Список элементов на удаление.</param>
        void RemoveDirectoryItems(string name, IEnumerable<string> items);

        /// <summary>
        /// Возвращает список данных необходимых для фильтрации.
        /// </summary>
        /// <param name="criteria"> Параметры фильтрации </param>
        /// <returns> Список данных необходимых для фильтрации </returns>
        FilterData GetFilterData(FilterCriteria criteria);

        /// <summary>
        /// Возвращает трек по идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор трека.</param>
        /// <returns>Параметры трека.</returns>
        TrackInfo GetTrack(Guid id);

        /// <summary>
        /// Возвращает количество треков, удовлетворяющих заданным условиям поиска.
        /// </summary>
        /// <param name="criteria">Критерий фильтрации треков.</param>
        /// <returns>Количество выбранных треков.</returns>
        int Count(FilterCriteria criteria);

        /// <summary>
        /// Выполняет фильтрацию треков.
        /// </summary>
        /// <param name="criteria">Критерий фильтрации треков.</param>
        /// <returns> Список треков удовлетворяющих условию фильтрации.</returns>
        TrackInfo[] Filter(FilterCriteria criteria);

        /// <summary>
        /// Добавляет трек в систему.
        /// </summary>
        /// <param name="trackInfo">Параметры добавляемого трека.</param>
        /// <param name="data">Данные трека</param>
        /// <param name="force">Признак игнорирования наличия дубликатов в системе</param>
        /// <returns>Параметры добавленного трека.</returns>
        TrackInfo Add(TrackInfo trackInfo, byte[] data, bool force);

        /// <summary>
        /// Adds track partial to the system.
        /// </summary>
        /// <param name="trackInfo">The track info.</param>
        /// <returns></returns>
        Guid AddByPartial(TrackInfo trackInfo);

        /// <summary>
        /// Uploads track partial data to the system.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="data">The data.</param>
        void Upload(Guid id, byte[] data);

        /// <summary>
        /// Обновляет параметры трека.
        /// </summary>
        /// <param name="trackInfo">Обновляемый трек.</param>
        /// <remarks>Обновляются только параметры трека, данные трека не меняются.</remarks>
        void Update(TrackInfo trackInfo);

        /// <summary>
        /// Удаляет трек.
        /// </summary>
        /// <param name="trackInfo">Данные трека.</param>
        void Remove(TrackInfo trackInfo);

        /// <summary>
        /// Выполняет поиск треков, с использованием алгоритма нечеткого сравнения треков.
        /// </summary>
        /// <param name="trackInfo">Данные трека.</param>
        /// <param name="isLazy">Признак выполнения нечеткого поиска.</param>
        /// <returns>Список найденных треков.</returns>
        TrackInfo[] Find(TrackInfo trackInfo, bool isLazy);

        /// <summary>
        /// Выполняет скачивание трека.
        /// </summary>
        /// <param name="trackInfo">Данные трека.</param>
        /// <returns>Поток данных трека.</returns>
        Stream Download(TrackInfo trackInfo);

        /// <summary>
        /// Downloads the track data.
        /// </summary>
        /// <param name="track">The track.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        byte[] Download(TrackInfo track, int offset, int count);

        /// <summary>
        /// Запускает процесс технического обслуживания.
        /// </summary>
        /// <param name="options">Параметры обслуживания.</param>
        void StartMaintenance(MaintenanceOptions options);

        /// <summary>
        /// Останавливает процесс технического обслуживания.
        /// </summary>
        void StopMaintenance();

        /// <summary>
        /// Возвращает текущий статус процесса технического обслуживания.
        /// </summary>
        /// <returns>Статус процесса технического обслуживания.</returns>
        MaintenanceStatus GetMaintenanceStatus();
    }
}
