/*
 * Plain record linking a point, its parent, a player and a name.
 */
namespace DbLayer.DTO
{
	public class PlayersData
	{
		public System.Guid point;
		public System.Guid parent;
		public System.Guid player;
		public string name;
	}
}
