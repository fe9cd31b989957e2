using System;
using System.Collections.Generic;

namespace DbLayer.Interface
{
    public interface IDbCopyrightTypesRepository
    {
        IDictionary<Guid, string> GetCopyrightTypes();
    }
}
