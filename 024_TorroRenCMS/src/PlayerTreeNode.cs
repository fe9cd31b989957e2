/*
 * Wraps a Player record for a tree. One constructor copies ID, tree position, name and client from
 * a PlayerInfo into a new Player; the other wraps a given Player as is.
 */
using System;
using DbLayer.DTO.Players;


namespace TorroRen.CMS
{
	public class PlayerTreeNode
	{
		private Player _player;

		public Player Data {
			get { return _player; }
		}

		public PlayerTreeNode(PlayerInfo player)
		{
			_player = new Player();
			_player.PlayerID = player.PlayerID;
			_player.PointsTreeID = player.PointsTreeID;
			_player.Name = player.Name;
			_player.ClientID = player.ClientID;
		}

		public PlayerTreeNode(Player player)
		{
			_player = player;
		}
	}

	public class Player
	{
		public Guid PlayerID;
		public Guid PointsTreeID;
		public string Name;
		public Guid ClientID;
	}
}
