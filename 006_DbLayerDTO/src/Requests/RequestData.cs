namespace DbLayer.DTO.Requests
{
	/// <summary>
	/// Заявка на изменение.
	/// </summary>
	public class RequestData
	{
		public System.Guid		RequestID;
		/// <summery>
		/// Дата созданния записи.
		/// </summery>
		public string			RequestTime;
		/// <summery>
		/// Если указан, то резервная копия данных (ключ) перед импортом.
		/// </summery>
		public string			URI;	//nvarchar(64)
		/// <summery>
		/// Комментарии к заявке.
		/// </summery>
		public string			Remarks;
		/// <summary>
		/// Название заявки.
		/// </summary>
		public string Name;
		/// <summery>
		/// Клиент - инициатор. Создание,редактирование,удаление и чтение заявки только внутри организации - клиента.
		/// </summery>
		public System.Guid		ClientID;
		/// <summary>
		/// Links this request to an earlier request it is based on.
		/// </summary>
		public System.Guid		BaseRequestID;
		/// <summery>
		/// Статус импорта.
		/// 0 - Новая;
		/// 1 - Течет загрузка данных;
		/// 2 - Ошибка
		/// 3 - Успешно завершилась;
		/// 4 - Откат импорта;
		/// 5 - Откат завершился успешно,
		/// </summery>
		public int				Status;	// bit 1 - error, bit 0 - cancel
	}
}
