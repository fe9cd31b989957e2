/*
 * Adds three selection flags to a player record. The constructor copies only PlayerID, Name and
 * State from the given record.
 */
using DbLayer.DTO.Players;

namespace BatchReportGenerator
{
    public class PlayerInfoEx : PlayerInfo
    {
        public bool Checked { get; set; }
        public bool RaoSelected { get; set; }
        public bool VoisKimSelected { get; set; }

        public PlayerInfoEx(PlayerInfo baseObject)
        {
            PlayerID = baseObject.PlayerID;
            Name = baseObject.Name;
            State = baseObject.State;
        }
    }
}
