using System;

namespace DbLayer.DTO
{
	/// <summary>
	/// Track entry for play-log reports; DurationMs is long here but int in Design.
	/// </summary>
	public class DesignPlayLogData
	{
		/// <summary>
		/// Реестровый индекс урна трека.
		/// </summary>
		public Guid URN { get; set; }
		/// <summery>
		/// наименование трека
		/// </summery>
		public string TrackName { get; set; }
		/// <summery>
		/// Длительность трека, мсек.
		/// </summery>
		public long DurationMs { get; set; }
	}
}
