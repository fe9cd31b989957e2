/*
 * Holds one player's fixed id and name, plus a mutable Checked flag that the view toggles and the
 * model filters on.
 */
using System;

namespace PlayersSelector
{
    public class SelectorPlayerInfo
    {
        public readonly Guid Id;
        public readonly string Name;
        public bool Checked { get; set; }

        public SelectorPlayerInfo(Guid playerId, string playerName, bool itemChecked = false)
        {
            Id = playerId;
            Name = playerName;
            Checked = itemChecked;
        }
    }
}
