using System;

namespace DbLayer.DTO.Players
{
	/// <summary>
	/// Представляет заметку, оставленную пользователем на плеере.
	/// </summary>
	public class PlayerNote
	{
		/// <summary>
		/// Идентификатор заметки.
		/// </summary>
		public Guid Id;
		/// <summary>
		/// Идентификатор плеера, к которому оставлена заметка.
		/// </summary>
		public Guid PlayerId;
		/// <summary>
		/// Идентификатор пользователя, оставившего заметку.
		/// </summary>
		public Guid UserId;
		/// <summary>
		/// Логин пользователя, оставившего заметку.
		/// </summary>
		public string UserLogin;
		/// <summary>
		/// Дата и время в UTC, когда была создана заметка.
		/// </summary>
		public DateTime CreatedTimeUtc;
		/// <summary>
		/// Текст заметки.
		/// </summary>
		public string Text;
	}
}
