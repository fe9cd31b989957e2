/*
 * Brings the cache database schema up to date through the data-access object handed to the
 * constructor. If the CoreMetadata table is missing, every core table is dropped and recreated in
 * its base layout and the schema version is stored as 0. The stored version is then compared with
 * the highest version found on the private methods tagged with the nested attribute. Each tagged
 * step from the stored version plus one up to that highest version runs in ascending order, and
 * the stored version is written back after each step that returns true. A later failure therefore
 * leaves the database recording the last step that completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TorroRen.DataAccess;
using TorroRen.Logging;

namespace TorroRen.Database
{
    /// <summary>
    /// Holds no state beyond the data-access object, so one instance can run Migrate once per
    /// startup; every step works through that shared object.
    /// </summary>
    internal class DatabaseMigrator
    {
        /// <summary>
        /// Thrown when the stored version is ahead of the newest step, when a step returns false,
        /// or, wrapping the cause, when building the base schema fails.
        /// </summary>
        public class DatabaseMigrationException : Exception
        {
            public DatabaseMigrationException() { }
            public DatabaseMigrationException(String message) : base(message) { }
            public DatabaseMigrationException(String message, Exception innerException) : base(message, innerException) { }
        }

        /// <summary>
        /// Marks a private instance method as the step that produces the given schema version;
        /// Migrate finds steps only by this tag, so an untagged method is never run and a tag on a
        /// public or static method is not found.
        /// </summary>
        private sealed class DatabaseMigrationMethodAttribute : Attribute
        {
            public int Version { get; private set; }

            public DatabaseMigrationMethodAttribute(int version)
            {
                Version = version;
            }
        }

        /// <summary>
        /// Static, so all migrator instances log through one logger named after this class.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private BaseDalc dalc;

        /// <summary>
        /// The caller passes the data-access object, and the migrator keeps it for all queries and
        /// statements; nothing here checks it for null.
        /// </summary>
        public DatabaseMigrator(BaseDalc dataAccess)
        {
            dalc = dataAccess;
        }

        /// <summary>
        /// Must run before other code relies on the newer columns. For an empty database it creates
        /// the base schema and then applies every step, 1 through 11.
        /// </summary>
        public void Migrate()
        {
            // Only CoreMetadata is checked; a database that has this table keeps all its data and
            // goes straight to the version comparison.
            if (!dalc.TableExists("CoreMetadata"))
            {
                CreateSchemaAndInitialise();
            }

            // Get the database schema version
            int version = dalc.Query<int>("select Value from CoreMetadata where Property = 'Database.SchemaVersion'");

            // Get the migration methods to use (those marked with DatabaseMigrationMethodAttribute)
            var migrationMethods =
                from m in GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                where m.GetCustomAttributes(false).Any( x => x is DatabaseMigrationMethodAttribute )
                select new { Method = m, Version = ((DatabaseMigrationMethodAttribute)m.GetCustomAttributes(false).Where(x => x is DatabaseMigrationMethodAttribute).First()).Version };

            // migrationMethods is a deferred LINQ query, so the reflection scan runs again for
            // Any, Max and each Where below; with no tagged methods at all, any stored version is
            // logged as up to date.
            if (migrationMethods.Any())
            {
                // With the methods shown this is 11, the highest tag.
                int newestVersion = migrationMethods.Max(x => x.Version);

                // A stored version above every known step means the database came from a build
                // with more steps, so the migrator refuses to work with an unknown schema.
                if (version > newestVersion)
                {
                    throw new DatabaseMigrationException(String.Format("Database schema version {0} is too high", version));
                }
                else if (version < newestVersion)
                {
                    logger.InfoFormat("Migrating database schema from version {0} to version {1}", version, newestVersion);

                    // Example: stored version 8 and newest 11 runs steps 9, 10 and 11 in that
                    // order, writing 9, 10 and 11 to CoreMetadata after each one.
                    for (int i = version + 1; i <= newestVersion; i++)
                    {
                        // Versions must be contiguous, because First throws
                        // InvalidOperationException when no method carries tag i; an exception
                        // raised inside a step reaches the caller wrapped in
                        // TargetInvocationException, and the cast assumes every step returns bool.
                        bool migrated = (bool)migrationMethods.Where(m => m.Version == i).Select( m => m.Method).First().Invoke(this, null);
                        if(migrated)
                        {
                            // The version is written after each step rather than once at the end,
                            // so a rerun after a failure resumes at the failed step instead of
                            // repeating finished ones.
                            dalc.Execute(String.Format("update CoreMetadata set Value = '{0}' where Property = 'Database.SchemaVersion'", i));
                        }
                        else
                        {
                            // Stops the loop, so no later step runs and the stored version stays
                            // at i - 1.
                            throw new DatabaseMigrationException(String.Format("Unexpected error migrating database schema at version [{0}]", i));
                        }
                    }
                }
                else
                {
                    logger.InfoFormat("Database schema version {0} is up-to-date", version);
                }
            }
            else
            {
                logger.InfoFormat("Database schema version {0} is up-to-date", version);
            }
        }

        /// <summary>
        /// Builds the base (version 0) schema. Columns added by later steps are left out here on
        /// purpose, because the loop adds them afterwards. The drops come first so that tables left
        /// behind without CoreMetadata do not make the create statements fail.
        /// </summary>
        private void CreateSchemaAndInitialise()
        {
            logger.Info("Creating and initialising database schema");

            // Every statement is collected first and then handed to the data-access object in one
            // call.
            var statements = new List<string>();

            // Drop all tables
            statements.Add("drop table if exists CoreMetadata");
            statements.Add("drop table if exists CoreConfiguration");
            statements.Add("drop table if exists CorePlayer");
            statements.Add("drop table if exists CoreFaceLayout");
            statements.Add("drop table if exists CoreZoneLayout");
            statements.Add("drop table if exists CoreZoneLoops");
            statements.Add("drop table if exists CoreZoneLoopSpots");
            statements.Add("drop table if exists CoreDesigns");
            statements.Add("drop table if exists CorePlayLog");
            statements.Add("drop table if exists CoreEventSource");
            statements.Add("drop table if exists CoreEventLog");
            statements.Add("drop table if exists CoreTasks");
            statements.Add("drop table if exists CoreTaskLog");

            // Create core metadata table
            statements.Add(
                @"
                create table CoreMetadata (
                    Property    varchar not null,
                    Value       varchar not null,
                    primary key ( Property )
                );");

            // Initialise database schema version
            statements.Add("insert into CoreMetadata (Property, Value) values ('Database.SchemaVersion', '0');");

            // Create core configuration table
            statements.Add(
                @"
                create table CoreConfiguration (
                    Key     varchar not null,
                    Value   varchar not null,
                    primary key ( Key )
                );");

            // Create core player table
            statements.Add(
                @"
                create table CorePlayer (
                    PlayerID            guid not null,
                    HardwareKey         char(32) not null,
                    PrimaryMacAddress   char(17) not null,
                    LastCheckInUtc      datetime null,
                    primary key ( PlayerID )
                );");

            // Create core face layout table
            statements.Add(
                @"
                create table CoreFaceLayout (
                    FaceID      guid not null,
                    PlayerID    guid not null,
                    Height      int not null,
                    Width       int not null,
                    X           int not null,
                    Y           int not null,
                    primary key ( FaceID ),
                    foreign key ( PlayerID ) references CorePlayer ( PlayerID )
                );");
            // Each foreign-key column in the base schema gets its own index; step 5 has to
            // recreate the two CoreZoneLoopSpots indexes because dropping that table removes them.
            statements.Add("create index IX_CoreFaceLayout_CorePlayer on CoreFaceLayout ( PlayerID );");

            // Create core zone layout table
            statements.Add(
                @"
                create table CoreZoneLayout (
                    ZoneID  guid not null,
                    FaceID  guid not null,
                    Height  int not null,
                    Width   int not null,
                    X       int not null,
                    Y       int not null,
                    primary key ( ZoneID ),
                    foreign key ( FaceID ) references CoreFaceLayout ( FaceID )
                );");
            statements.Add("create index IX_CoreZoneLayout_CoreFaceLayout on CoreZoneLayout ( FaceID );");


            // Create core designs table
            statements.Add(
                @"
                create table CoreDesigns (
                    DesignID    guid not null,
                    BundleID    guid null,
                    BundleOrder int null,
                    URN varchar not null,
                    DurationMs  int null,
                    Checksum    varchar not null,
                    primary key ( DesignID )
                );");

            // Create core zone loops table
            statements.Add(
                @"
                create table CoreZoneLoops (
                    ZoneLoopID      guid not null,
                    ZoneID          guid not null,
                    Start           bigint not null,
                    End             bigint not null,
                    LengthS         int not null,
                    FixedSpots      bit not null,
                    Overbookable    bit not null,
                    primary key ( ZoneLoopID ),
                    foreign key ( ZoneID ) references CoreZoneLayout ( ZoneID )
                );");
            statements.Add("create index IX_CoreZoneLoops_CoreZoneLayout on CoreZoneLoops ( ZoneID );");

            // Create core zone loop spots table
            statements.Add(
                @"
                create table CoreZoneLoopSpots (
                    ZoneLoopSpotID  guid not null,
                    ZoneLoopID      guid not null,
                    BookingID       guid null,
                    BundleID        guid null,
                    LengthS         int not null,
                    Start           bigint not null,
                    End             bigint not null,
                    StartTimeS      int null,
                    EndTimeS        int null,
                    WeekDays        int null,
                    PlayOrder       int null,
                    primary key ( ZoneLoopSpotID ),
                    foreign key ( ZoneLoopID ) references CoreZoneLoops ( ZoneLoopID ),
                    foreign key ( BundleID ) references CoreDesigns ( BundleID )
                );");
            statements.Add("create index IX_CoreZoneLoopSpots_CoreZoneLoops on CoreZoneLoopSpots ( ZoneLoopID );");
            statements.Add("create index IX_CoreZoneLoopSpots_CoreDesigns on CoreZoneLoopSpots ( BundleID );");

            // Create core proof of play table
            statements.Add(
                @"
                    create table CorePlayLog (
                        PlayerID    guid not null,
                        DesignID    guid not null,
                        BookingID   guid null,
                        Played      long not null,
                        foreign key ( PlayerID ) references CorePlayer ( PlayerID )
                );");
            statements.Add("create index IX_CorePlayLog_CorePlayer on CorePlayLog ( PlayerID );");

            // Create core event source table
            statements.Add(
                @"
                    create table CoreEventSource (
                        SourceID    guid not null,
                        Name        varchar not null,
                        primary key ( SourceID )
                );");

            // Create core event log table
            statements.Add(
                @"
                    create table CoreEventLog (
                        EventID     guid not null,
                        SourceID    guid not null,
                        Log         int not null,
                        Level       int not null,
                        Code        int null,
                        Data        varchar null,
                        Exception   varchar null,
                        LoggedUtc   bigint not null,
                        primary key ( EventID ),
                        foreign key ( SourceID ) references CoreEventSource ( SourceID )
                );");
            statements.Add("create index IX_CoreEventLog_CoreEventSource on CoreEventLog ( SourceID );");

            // Create core tasks table
            statements.Add(
                @"
                    create table CoreTasks (
                        TaskInstanceID  guid not null,
                        TaskID          varchar not null,
                        Run             bigint not null,
                        Immediately     bit not null,
                        Parameters      varchar null,
                        primary key ( TaskInstanceID )
                );");

            // Create core tasks log table
            statements.Add(
                @"
                    create table CoreTaskLog (
                        TaskInstanceID  guid not null,
                        Ran             long not null,
                        Status          int not null,
                        Result          varchar null,
                        Exception       varchar null,
                        primary key ( TaskInstanceID )
                );");

            // Execute the statements
            try
            {
                // Whatever the data-access layer throws is rewrapped below so callers only need to
                // catch the migration exception, with the cause kept as InnerException.
                dalc.Execute(statements);
            }
            catch (Exception ex)
            {
                throw new DatabaseMigrationException("An unexpected error occurred creating and initialising the database schema. Check the InnerException for details.", ex);
            }

            logger.Info("Database schema created and initialised");
        }

        /// <summary>
        /// Steps 1 and 4 change nothing but return true, so the loop finds a method for every
        /// version number and the stored version still advances.
        /// </summary>
        [DatabaseMigrationMethod(1)]
        private bool MigrateVersion1()
        {
            return true;
        }

        [DatabaseMigrationMethod(2)]
        private bool MigrateVersion2()
        {
            // A not-null column added to a table that may already hold rows needs the default,
            // which gives existing rows the value 0.
            dalc.Execute("alter table CoreDesigns add column Locked bit not null default 0");
            return true;
        }

        [DatabaseMigrationMethod(3)]
        private bool MigrateVersion3()
        {
            dalc.Execute("alter table CoreDesigns add column LockedBy guid null");
            return true;
        }

        [DatabaseMigrationMethod(4)]
        private bool MigrateVersion4()
        {
            return true;
        }

        /// <summary>
        /// Changing a primary key means rebuilding the table: the rows are copied to an unkeyed
        /// temporary table, the original is dropped and recreated with the composite key, and the
        /// rows are copied back.
        /// </summary>
        [DatabaseMigrationMethod(5)]
        private bool MigrateVersion5()
        {
            // Widen the CoreZoneLoopSpots primary key
            dalc.Execute(
                @"
                create table TmpZoneLoopSpots (
                    ZoneLoopSpotID  guid not null,
                    ZoneLoopID      guid not null,
                    BookingID       guid null,
                    BundleID        guid null,
                    LengthS         int not null,
                    Start           bigint not null,
                    End             bigint not null,
                    StartTimeS      int null,
                    EndTimeS        int null,
                    WeekDays        int null,
                    PlayOrder       int null
                );");
            // select * copies by column position, so the temporary table must list the same
            // columns in the same order as CoreZoneLoopSpots.
            dalc.Execute(@"insert into TmpZoneLoopSpots select * from CoreZoneLoopSpots");
            // Dropping the table also removes its indexes, which are recreated after the new table
            // exists.
            dalc.Execute(@"drop table CoreZoneLoopSpots");
            dalc.Execute(
                @"
                create table CoreZoneLoopSpots (
                    ZoneLoopSpotID  guid not null,
                    ZoneLoopID      guid not null,
                    BookingID       guid null,
                    BundleID        guid null,
                    LengthS         int not null,
                    Start           bigint not null,
                    End             bigint not null,
                    StartTimeS      int null,
                    EndTimeS        int null,
                    WeekDays        int null,
                    PlayOrder       int null,
                    primary key ( ZoneLoopSpotID, BundleID, Start, End ),
                    foreign key ( ZoneLoopID ) references CoreZoneLoops ( ZoneLoopID ),
                    foreign key ( BundleID ) references CoreDesigns ( BundleID )
                );");
            // The index names match the ones in the base schema, so databases reach the same
            // layout whether they were built new or migrated.
            dalc.Execute(@"create index IX_CoreZoneLoopSpots_CoreZoneLoops on CoreZoneLoopSpots ( ZoneLoopID );");
            dalc.Execute(@"create index IX_CoreZoneLoopSpots_CoreDesigns on CoreZoneLoopSpots ( BundleID );");
            // The copy back fails if two existing rows share the same values for the new
            // four-column key, and the exception then stops the migration at this version.
            dalc.Execute(@"insert into CoreZoneLoopSpots select * from TmpZoneLoopSpots");
            // The temporary table is dropped only after the copy back, so the rows stay in
            // TmpZoneLoopSpots until they are back in the rebuilt table.
            dalc.Execute(@"drop table TmpZoneLoopSpots");

            return true;
        }

        [DatabaseMigrationMethod(6)]
        private bool MigrateVersion6()
        {
            // Existing zones get Z = 0 from the default; steps 7 to 9 and 11 add their
            // CoreZoneLayout columns the same way, so older rows receive the default values.
            dalc.Execute("alter table CoreZoneLayout add column Z int default 0");
            return true;
        }

        [DatabaseMigrationMethod(7)]
        private bool MigrateVersion7()
        {
            dalc.Execute("alter table CoreZoneLayout add column Volume int default 100");
            return true;
        }

        [DatabaseMigrationMethod(8)]
        private bool MigrateVersion8()
        {
            dalc.Execute("alter table CoreZoneLayout add column FadeIn int default 0");
            // These three columns are added by separate statements, each with its own default of
            // 0.
            dalc.Execute("alter table CoreZoneLayout add column FadeOut int default 0");
            dalc.Execute("alter table CoreZoneLayout add column FadeCross int default 0");
            return true;
        }

        [DatabaseMigrationMethod(9)]
        private bool MigrateVersion9()
        {
            dalc.Execute("alter table CoreZoneLayout add column BgFadeIn int default 0");
            dalc.Execute("alter table CoreZoneLayout add column BgFadeOut int default 0");
            return true;
        }

        /// <summary>
        /// Step 10 replaces CorePlayLog rather than altering it, so any rows logged under the old
        /// layout are discarded.
        /// </summary>
        [DatabaseMigrationMethod(10)]
        private bool MigrateVersion10()
        {
            dalc.Execute("drop table if exists CorePlayLog");
            // The \t sequences are C# escapes for tab characters in a regular string literal. The
            // new layout has BundleID and URN columns in place of DesignID and BookingID, and no
            // index on PlayerID is created here.
            dalc.Execute("CREATE TABLE `CorePlayLog` (`PlayerID`\tguid NOT NULL, `BundleID`\tguid NOT NULL,`URN`\tguid NOT NULL,`Played`\tlong NOT NULL, FOREIGN KEY(`PlayerID`) REFERENCES CorePlayer (PlayerID))");
            return true;
        }

        [DatabaseMigrationMethod(11)]
        private bool MigrateVersion11()
        {
            // Existing zones get a DefaultDuration of 10 from the column default.
            dalc.Execute("alter table CoreZoneLayout add column DefaultDuration int default 10");
            return true;
        }
    }
}
