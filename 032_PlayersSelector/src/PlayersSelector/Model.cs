/*
 * Builds one unchecked player entry per dictionary pair of id and name, then derives the selected
 * players by filtering on Checked.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PlayersSelector
{
    public class Model : IModel
    {
        public IReadOnlyList<SelectorPlayerInfo> Players { get; private set; }
        public IReadOnlyList<SelectorPlayerInfo> SelectedPlayers
        {
            // A new list is built on each read, so it reflects every toggle made since the
            // previous read.
            get { return Players.Where(x => x.Checked).ToList(); }
        }

        public Model(IDictionary<Guid, string> playerIds)
        {
            Players = new ReadOnlyCollection<SelectorPlayerInfo>(playerIds.Select(x => new SelectorPlayerInfo(x.Key, x.Value, false)).ToList());
        }
    }
}
