/*
 * Holds one player's service state id and when it was updated.
 */
using System;

namespace DbLayer.Interface
{
    public class PlayerServiceState
    {
        public int StateId { get; set; }
        public DateTime Updated { get; set; }
    }
}
