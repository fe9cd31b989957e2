/*
 * Declares a tree of points, each with a Guid id, a parent and a name. It supports reads by
 * parent, renaming, moves, and parent and child lookups.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;

namespace DbLayer.Interface
{
    public interface IDbPointsTree
    {
        void CreateUnconnectedPlayersRoot();

        /// <summary>
        /// allowEmptyId defaults to false, so callers must pass true explicitly.
        /// </summary>
        void Insert(Guid id, Guid parent, string name, bool allowEmptyId = false);
        
        void UpdateName(Guid id, string name);
        
        void Delete(Guid id);
        
        IEnumerable<PlayersData> GetLayers(Guid parent);

        IEnumerable<PlayersData> GetAll();
        
        void MovePoint(Guid id, Guid newParent);

        Guid GetParentId(Guid id);
        
        IEnumerable<Guid> GetChildren(Guid id);
    }
}
