/*
 * Holds one client's ID, display name and two flags for display. The parameterless constructor
 * creates a new client with a random ID and default values, leaving PlayersCount at zero. The
 * other constructor copies values that are already stored, including the player count.
 */
using System;

namespace TorroRen.CMS
{
	public class ClientTreeNode
	{
		private const string CLIENT_DEFAULT_PASSWORD = "1234";
		private const string CLIENT_DEFAULT_DISPLAYNAME = "ГОСТЬ";
		private const string CLIENT_DEFAULT_EMAIL = "";
		private const bool CLIENT_DEFAULT_DISABLED = false;
		private const bool CLIENT_DEFAULT_REELAUTOCONFIRM = false;

		public readonly Guid ClientID;
		public readonly int PlayersCount;
		public string DisplayName { get; set; }
		public bool Disabled { get; set; }
		public bool ReelAutoconfirm { get; set; }

		public ClientTreeNode()
		{
			ClientID = Guid.NewGuid();
			DisplayName = CLIENT_DEFAULT_DISPLAYNAME;
			Disabled = CLIENT_DEFAULT_DISABLED;
			ReelAutoconfirm = CLIENT_DEFAULT_REELAUTOCONFIRM;
		}

		public ClientTreeNode(Guid id, string displayName, bool disabled, bool reelAutoconfirm, int playersCount = 0)
		{
			ClientID = id;
			DisplayName = displayName;
			Disabled = disabled;
			ReelAutoconfirm = reelAutoconfirm;
			PlayersCount = playersCount;
		}
	}
}
