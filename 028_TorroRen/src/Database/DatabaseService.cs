using System.IO;
using TorroRen.DataAccess;
using TorroRen.Environment;
using TorroRen.Logging;
using TorroRen.ServiceStack;
using System.Reflection;

namespace TorroRen.Database
{
    /// <summary>
    /// Service that provides access to the cache database.
    /// </summary>
    public class DatabaseService : IInitialiseService, IRequiredService
    {
        /// <summary>
        /// Recomputed on each access from Paths.CacheDirectory.
        /// </summary>
        public static string DatabaseFile { get { return Path.Combine(Paths.CacheDirectory, "cache.db"); } }

        /// <summary>
        /// Should all sql statements be logged by the DAL?
        /// </summary>
        private static bool logSql = false;

        /// <summary>
        /// All DALCs share this object in order to lock correctly.
        /// </summary>
        private static readonly object syncObject = new object();

        static DatabaseService()
        {
            // Read once per process, so a later change to the argument has no effect.
            ApplicationContext.GetArgumentBool("debugsql", out logSql);
        }

        string IService.ServiceName { get { return MethodInfo.GetCurrentMethod().DeclaringType.ToString(); } }

        /// <summary>
        /// Recovery runs first so the migrator opens the recovered file.
        /// </summary>
        void IInitialiseService.Initialise()
        {
            // Run database recovery, then migrate the database schema
            using (var dr = new DatabaseRecovery())
            {
                dr.Run();
            }

            using (var dalc = CreateDalc())
            {
                new DatabaseMigrator(dalc as BaseDalc).Migrate();
            }
        }


        public IDalc CreateDalc()
        {
            return new SqliteDalc(logSql);
        }

        /// <summary>
        /// Returns the same object for every DALC, so all DALCs serialise on one lock; the argument
        /// is not used.
        /// </summary>
        public static object GetSyncObject(IDalc dalc)
        {
            return syncObject;
        }
    }
}
