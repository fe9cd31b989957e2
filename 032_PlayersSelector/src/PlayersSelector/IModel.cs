/*
 * Read-only access to all selectable players and to the checked subset.
 */
using System.Collections.Generic;
namespace PlayersSelector
{
    public interface IModel
    {
        IReadOnlyList<SelectorPlayerInfo> Players { get; }
        IReadOnlyList<SelectorPlayerInfo> SelectedPlayers { get; }
    }
}
