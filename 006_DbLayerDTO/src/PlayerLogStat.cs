namespace DbLayer.DTO
{
	/// <summary>
	/// Статистика (за период) проигрывания треков указаннного плеера.
	/// </summary>
	public class PlayerLogStat
	{
		/// <summary>
		/// Player this count belongs to; Name is copied alongside for reports.
		/// </summary>
		public System.Guid	PlayerId;
		/// <summary>
		/// Имя плеера.
		/// </summary>
		public string		Name;
		/// <summary>
		/// Количество проигрываний.
		/// </summary>
		public int			LogCount;
	}
}
