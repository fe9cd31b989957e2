namespace DbLayer.DTO
{
	/// <summary>
	/// Класс для передачи данных о проигрываемых треках.
	/// </summary>
	public class PlayLogData
	{
		/// <summary>
		/// One finished play; a PlayLog with several Played stamps maps to several of these.
		/// </summary>
		public System.Guid			PlayerId;
		public System.Guid			URN;
		public System.Guid			BundleId;
		/// <summary>
		/// Время (количество секунд) когда прозвучало окончание трека.
		/// </summary>
		public long					Played;
	}
}
