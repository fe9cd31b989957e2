using System.ComponentModel;

namespace MediaBase.Core.Entities
{
    /// <summary>
    /// Error codes carried in service responses; each Description holds the text shown to users.
    /// The numbers travel over the wire, so existing values must not be renumbered. Maintenance and
    /// internal errors take the top values 253 to 255, leaving the range after 12 free for new
    /// validation codes.
    /// </summary>
    public enum MediaBaseError
    {
        /// <summary>
        /// Успешно.
        /// </summary>
        [Description("Успешно")]
        None = 0,

        /// <summary>
        /// Не задано имя справочника.
        /// </summary>
        [Description("Не задано имя справочника")]
        InvalidDirectoryName = 1,

        /// <summary>
        /// Справочник не найден.
        /// </summary>
        [Description("Справочник не найден")]
        DirectoryNotFound = 2,

        /// <summary>
        /// Не заданы элементы справочника.
        /// </summary>
        [Description("Не заданы элементы справочника")]
        InvalidDirectoryItems = 3,

        /// <summary>
        /// Элементы справочника содержат запрещённые спецсимволы.
        /// </summary>
        [Description("Элементы справочника содержат запрещённые спецсимволы")]
        DirectoryItemsContainsInvalidChars = 4,

        /// <summary>
        /// Не задан идентификатор трека.
        /// </summary>
        [Description("Не задан идентификатор трека")]
        InvalidTrackId = 5,

        /// <summary>
        /// Не задано имя файла трека.
        /// </summary>
        [Description("Не задано имя файла трека")]
        InvalidFileName = 6,

        /// <summary>
        /// Не задан трек.
        /// </summary>
        [Description("Не задан трек")]
        InvalidTrackInfo = 7,

        /// <summary>
        /// Не заданы данные файла трека.
        /// </summary>
        [Description("Не заданы данные файла трека")]
        InvalidTrackFileData = 8,

        /// <summary>
        /// Трек отсутствует в базе данных.
        /// </summary>
        [Description("Трек отсутствует в базе данных")]
        TrackNotFound = 9,

        /// <summary>
        /// Файл трека не найден. Необходимо выполненить техобслуживание сервера.
        /// </summary>
        [Description("Файл трека не найден. Необходимо выполненить техобслуживание сервера.")]
        FileNotFound = 10,

        /// <summary>
        /// Трек уже был добавлен.
        /// </summary>
        [Description("Трек уже был добавлен")]
        TrackDuplicated = 11,

        /// <summary>
        /// Не задан критерий фильтрации
        /// </summary>
        [Description("Не задан критерий фильтрации")]
        InvalidFilterCriteria = 12,

        /// <summary>
        /// Выполняется техническое обслуживание сервера.
        /// </summary>
        [Description("Выполняется техническое обслуживание сервера")]
        MaintenanceExecuting = 253,

        /// <summary>
        /// Техническое обслуживание сервера не выполняется.
        /// </summary>
        [Description("Техническое обслуживание сервера не выполняется")]
        MaintenanceNotExecuting = 254,

        /// <summary>
        /// Внутренняя ошибка сервера.
        /// </summary>
        [Description("Внутренняя ошибка сервера")]
        InternalServerError = 255
    }
}
