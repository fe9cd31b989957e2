/*
 * Internal playlist contract that names the design-selector Type, builds a zone's spot loop from a
 * default duration and saves zone loops.
 */
using System;
using System.Collections.Generic;

namespace TorroRen.Playlist
{
	interface IPlaylistManager : IDisposable
	{
		Type DesignSelector { get; }

		IEnumerable<ISpot> GenerateLoop(Guid zoneID, int defaultDuration);

		void SavePlaylist(IEnumerable<IZoneLoop> zoneLoops);
	}
}
