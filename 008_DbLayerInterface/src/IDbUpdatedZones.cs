/*
 * Declares Lock, UnLock and Clear alongside a read of zone Guids.
 */
using System;
using System.Collections.Generic;

namespace DbLayer.Interface
{
    public interface IDbUpdatedZones
    {
        void Lock();
        void UnLock();
        void Clear();

        IEnumerable<Guid> GetZones();
    }
}
