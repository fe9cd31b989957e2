/*
 * Declares playlist and reel entries per player: Update overloads for PlaylistData and
 * PlaylistReelData, reads by player, and deletes by record or by player.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO.Playlists;

namespace DbLayer.Interface
{
    public interface IDbPlaylistExt
    {
        void Update(PlaylistData playlist);
        void Update(PlaylistReelData reel);
        void Delete(Guid ReelRecordID);
        void DeleteForPlayer(Guid playerID);
        IEnumerable<PlaylistData> GetPlaylistByPlayer(Guid playerID);
        IEnumerable<PlaylistReelData> GetReelsByPlayer(Guid playerID);
    }
}
