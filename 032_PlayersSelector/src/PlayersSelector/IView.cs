/*
 * Contract for the selector dialog: it takes the player list and reports checkbox toggles by
 * player id, closing and confirmation.
 */
using System;
using System.Collections.Generic;
using EventHandlerExtensions;

namespace PlayersSelector
{
    public interface IView
    {
        IReadOnlyList<SelectorPlayerInfo> Players { set; get; }
        event EventHandler<EventArgs<Tuple<Guid, bool>>> CheckedChanged;
        event EventHandler<EventArgs> ViewClosed;
        event EventHandler<EventArgs> RegenerationCommited;
    }
}
