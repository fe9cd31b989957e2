namespace DbLayer.DTO
{
	/// <summary>
	/// История воспроизведения трека.
	/// </summary>
	public class PlayedTracks
	{
		/// <summery>
		/// Время (sec.) трансляции трека.
		/// </summery>
		public long Played;
		/// <summery>
		/// Длительность (sec.) трека.
		/// </summery>
		public long Duration;
		/// <summary>
		/// Реестровый индекс трека.
		/// </summary>
		public System.Guid Urn;
		/// <summary>
		/// Наименование трека.
		/// </summary>
		public string Name;
		/// <summary>
		///	Признак того, что данный трек является ролью.
		/// </summary>
		public bool	IsReel;
	}
}
