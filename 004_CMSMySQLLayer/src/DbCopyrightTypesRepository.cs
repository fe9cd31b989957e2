using System;
using System.Collections.Generic;
using System.Data;
using DbLayer.DTO;

namespace CMSMySQLLayer
{
    /// <summary>
    /// Repository описания правообладателей
    /// </summary>
    public class DbCopyrightTypesRepository : DbBase, DbLayer.Interface.IDbCopyrightTypesRepository
    {
        public DbCopyrightTypesRepository(Database db)
            : base(db)
        {
        }

        /// <summary>
        /// Получение списка описаний
        /// </summary>
        public IDictionary<Guid, string> GetCopyrightTypes()
        {
            var repo = new Dictionary<Guid, string>();

            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlGetCopyrightTypes;

                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            var id = Database.GetGuid(row, true, "Id");
                            var type = Database.GetString(row, true, "Type");                            
                            // Add throws on a repeated Id. A NULL Id becomes Guid.Empty and a NULL
                            // Type an empty string.
                            repo.Add(id, type);
                        }
                    }
                }
            }
            
            return repo;
        }

        // SQL-запросы
        private const string SqlGetCopyrightTypes = "SELECT Id, Type FROM copyright_types";
    }  
}
