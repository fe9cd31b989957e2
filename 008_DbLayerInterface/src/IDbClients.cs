/*
 * Declares client records: listing, fetching by Guid, inserting from fields or a ClientData, two
 * update overloads, deletion, and lookups linking clients with folders and user accounts.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;

namespace DbLayer.Interface
{
    public interface IDbClients
    {
        IEnumerable<ClientData> GetClients();

        ClientData GetClient(Guid clientID);

        void Insert(Guid clientID, string display_name, bool reelAutoconfirm);

        void InsertClient(ClientData client);
        
        void DeleteClient(Guid clientID);
        
        void UpdateClient(Guid clientID, string display_name, bool disabled, bool reelAutoconfirm);

        void UpdateClient(Guid clientID, string display_name);

        /// <summary>
        /// Returns a nullable Guid, so callers must handle a null result.
        /// </summary>
        Guid? FindClientIdByFolderId(Guid folderId);

        IEnumerable<UserAccount> GetUserAccountsByHomeFolderIdAndClientId(Guid homeFolderId, Guid clientId);
    }
}
