using System;

namespace DbLayer.DTO
{
	/// <summary>
	/// Данные организации-клиента.
	/// </summary>
	public class ClientData
	{
		#region Members

		/// <summary>
		/// Идентификатор организации-клиента.
		/// </summary>
		public Guid ClientID;
		/// <summary>
		/// Отображаемое имя организации-клиента.
		/// </summary>
		public string DisplayName;
		/// <summary>
		/// Флаг отключения.
		/// </summary>
		public bool Disabled;
		/// <summary>
		/// Автоматическое подтверждение ролей.
		/// </summary>
		public bool ReelAutoconfirm;

		#endregion
	}
}
