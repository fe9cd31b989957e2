using System.Collections.Generic;

namespace DbLayer.DTO
{
	/// <summary>
	/// Фиксация факта завершения проигрывания трека плеером.
	/// </summary>
	public sealed class PlayLog
	{
		// Идентификатор Бандла
		public System.Guid BundleId { get; set; }

		// Идентификатор Design трека в Бандле
		public System.Guid URN { get; set; }

		/// <summary>
		/// Список меток времени завершения проигрывания.
		/// </summary>
		public System.Collections.Generic.List<long> Played { get; set; }
	}
}
