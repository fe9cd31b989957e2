namespace DbLayer.DTO
{
	/// <summary>
	/// Данные обновления плеера.
	/// Определяется по официальному номеру версии программы.
	/// Использование: выдается плееру по HeartBeat, если его версия не указана или устарела,
	/// чтобы установить или обновить программу.
	/// Поля Friendly равно Version означают скрытое обновление (без запроса подтверждения у пользователя).
	/// </summary>
	public class UpdateData
	{
		/// <summary>
		/// Primary key; the version string and VersionNumber identify the release itself.
		/// </summary>
		public System.Guid	UpdateID;
		/// <summery>
		/// Unique Resource Identifier.
		/// Файл локального релиза.
		/// </summery>
		public string	URI;
		/// <summery>
		/// Номер версии релиза.
		/// </summery>
		public string	Version;
		/// <summery>
		/// Numeric Version.
		/// Number used in FTP updates system.
		/// </summery>
		public int		VersionNumber;
	}
}
