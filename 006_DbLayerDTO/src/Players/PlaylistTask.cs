using System;

namespace DbLayer.DTO.Players
{
	public class PlaylistTask
	{
		/// <summary>
		/// One playlist build attempt for a player; Error marks a failed build.
		/// </summary>
		public Guid PlaylistTaskID;
		public Guid PlayerID;
		/// <summery>
		/// Дата создания плэйлиста.
		/// </summery>
		public DateTime Time;

		/// <summery>
		/// Истина, если создание плэйлиста завершилось неудачей.
		/// </summery>
		public bool Error;
	}
}
