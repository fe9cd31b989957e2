/*
 * Describes a player zone's size, position, layer, volume and default duration; FadeParams groups
 * the fade timings a zone carries.
 */
namespace DbLayer.DTO
{
    /// <summary>
    /// Класс для AddZoneData
    /// </summary>
	public class ZoneData
	{
		public System.Guid ZoneID { get; set; }

		public int DefaultDurationS;
		public int Height { get; set; }
		public int Width { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
        /// <summary>
        /// Layer 0 is the player's main audio zone, as ZoneType.Main records.
        /// </summary>
        public int Z { get; set; }
		public int Volume { get; set; }
		public FadeParams Fade { get; set; }
	}

	public class FadeParams
	{
		public int FadeIn { get; set; }
		public int FadeOut { get; set; }
		public int FadeCross { get; set; }
		public int BgFadeIn { get; set; }
		public int BgFadeOut { get; set; }
	}
}
