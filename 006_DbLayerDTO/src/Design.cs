/*
 * Plain record of one design within a bundle: its order there, URN, duration in milliseconds and
 * checksum.
 */
namespace DbLayer.DTO
{
	public sealed class Design
	{
		public System.Guid				DesignID { get; set; }
		public System.Guid				BundleID { get; set; }
		public int						BundleOrder { get; set; }
		public string					URN { get; set; }
		public int						DurationMs { get; set; }
		public string					Checksum { get; set; }
	}
}
