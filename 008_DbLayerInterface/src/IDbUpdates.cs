/*
 * Reads update data for a channel name and an update URI by Guid.
 */
using DbLayer.DTO;
using System;

namespace DbLayer.Interface
{
    public interface IDbUpdates
    {
        UpdateData GetUpdateData(string channel);
        String GetUpdateUri(Guid id);
    }
}
