/*
 * Declares the data layer's single entry point. It is one disposable object that opens a
 * connection and exposes the raw IDbConnection. It hands out one repository interface per data
 * area. Work spanning several repositories can be passed as an Action to Transaction under a name.
 */
#region using
using System;
using System.Data;
#endregion

namespace DbLayer.Interface
{
    public interface IDatabase : IDisposable {
        void OpenConnection();

        IDatabase Db { get; }

        /// <summary>
        /// Typed only as object, so callers can use it in a lock statement; the interface itself
        /// does not say what it guards.
        /// </summary>
        object lockdb { get; }

        IDbConnection Dbcon { get; }
        IDbPlayers Players { get; }
        IDbClients Clients { get; }
        IDbDesigns Designs { get; }
        IDbZoneLoopSpots ZoneLoopSpots { get; }
        IDbZoneLoops ZoneLoops { get; }
        IDbPointsTree PointsTree { get; }
        IDbBundles Bundles { get; }
        IDbReels Reels { get; }
        IDbPlayLog PlayLogs { get; }
        IDbUpdates Updates { get; }
        IDbPlaylistExt PlaylistExt { get; }
        IDbUpdatedZones UpdatedZones { get; }
        IDbEventLog EventLog { get; }
        IDbRequests Requests { get; }
        IDbCopyrightTypesRepository CopyrightTypes { get; }
        IDbPlayerServiceState DbPlayerServiceState { get; }
        IDbUserAccounts UserAccounts { get; }
        IDbUserEventLogs UserEventLogs { get; }

        void Transaction(string name, System.Action action);
    }

}
