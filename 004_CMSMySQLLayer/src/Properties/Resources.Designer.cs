namespace CMSMySQLLayer.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CMSMySQLLayer.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to -- Tables that exist before the first DbMigration step (schema version 0). Run once, when the
        ///-- metadata table is created; IF NOT EXISTS leaves the tables of an older database as they are.
        ///CREATE TABLE IF NOT EXISTS PointsTree ( [rest of string was truncated]&quot;;.
        /// </summary>
        internal static string base_schema {
            get {
                return ResourceManager.GetString("base_schema", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to begin
        ///
        ///insert into update_history (ver, update_ver, update_date, updated) value (12, 12, CURRENT_TIMESTAMP, 0);
        ///
        ///CREATE DEFINER=`root`@`localhost` TRIGGER `user_groups_BINS_HomeGroupId` BEFORE INSERT ON `user_groups` FOR EACH ROW BEGIN
        ///SET NEW.HomeGroupId = UUID();
        ///END;
        ///
        ///CREATE DEFINER=`root`@`localhost` TRIGGER `user_accounts_BINS_HomeGroupId` BEFORE INSERT ON `user_accounts` FOR EACH ROW BEGIN
        ///SET NEW.HomeGroupId = UUID();
        ///END;
        ///
        ///CREATE DEFINER=`root`@`localhost` TRIGGER `user_groups_AINS_UserAccountLinks` AFTER INSERT ON `user_groups` FOR EACH ROW BEGI [rest of string was truncated]&quot;;.
        /// </summary>
        internal static string update12 {
            get {
                return ResourceManager.GetString("update12", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to begin
        ///
        ///insert into update_history (ver, update_ver, update_date, updated) value (16, 16, CURRENT_TIMESTAMP, 0);
        ///
        ///create table Clients (
        ///  ClientID varchar(36) NOT NULL,
        ///  DisplayName varchar(250) DEFAULT &apos;&apos; character set utf8mb4 COLLATE utf8mb4_unicode_ci,
        ///  HomeGroupId varchar(36) NOT NULL,
        ///  Disabled BIT NOT NULL DEFAULT true,
        ///  PRIMARY KEY (ClientId),
        ///  CONSTRAINT `fk_Clients_HomeGroupId` FOREIGN KEY (HomeGroupId) REFERENCES user_groups (HomeGroupId) ON UPDATE CASCADE
        ///) ENGINE=InnoDB DEFAULT CHAR [rest of string was truncated]&quot;;.
        /// </summary>
        internal static string update16 {
            get {
                return ResourceManager.GetString("update16", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to begin
        ///insert into update_history (ver, update_ver, update_date, updated) value (25, 25, CURRENT_TIMESTAMP, 1);
        ///
        ///alter table Clients modify ClientID varchar(36) NOT NULL;
        ///
        ///alter table Clients modify DisplayName varchar(250) DEFAULT &apos;&apos; character set utf8mb4 COLLATE utf8mb4_unicode_ci;
        ///
        ///alter table Clients modify HomeGroupId varchar(36) NOT NULL;
        ///
        ///ALTER TABLE user_accounts 
        ///ADD COLUMN ClientId varchar(36);
        ///
        ///create table Places (
        ///  PlaceID varchar(36) NOT NULL,
        ///  ClientID varchar(36) NOT NULL,
        ///  DisplayName varchar(250) DEFAULT &apos;&apos; character set utf8mb4 COLLATE utf8mb4_unicode_ci,
        /// [rest of string was truncated]&quot;;.
        /// </summary>
        internal static string update25 {
            get {
                return ResourceManager.GetString("update25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to begin
        ///
        ///insert into update_history (ver, update_ver, update_date, updated) value (26, 26, CURRENT_TIMESTAMP, 1);
        ///
        ///CREATE DEFINER=`root`@`localhost` TRIGGER `clients_BINS_HomeGroupId` BEFORE INSERT ON `Clients` FOR EACH ROW BEGIN
        ///  IF EXISTS(SELECT * FROM user_groups WHERE Name like concat(&apos;__c_&apos;, left(NEW.ClientId, 36), &apos;__&apos;)) THEN
        ///    SIGNAL SQLSTATE &apos;45000&apos; SET MESSAGE_TEXT = &apos;ClientId is already used by another client!&apos;;
        ///  END IF;
        ///  SET NEW.HomeGroupId = UUID();
        ///  INSERT INTO user_groups (Name, HomeGroupId) VALUES (concat(&apos;__c_&apos;, NEW.ClientId, &apos;__&apos;), [rest of string was truncated]&quot;;.
        /// </summary>
        internal static string update26 {
            get {
                return ResourceManager.GetString("update26", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to begin
        ///
        ///insert into update_history (ver, update_ver, update_date, updated) value (75, 75, CURRENT_TIMESTAMP, 1);
        ///
        ///create table player_service_state (
        ///  Id INT NOT NULL,
        ///  Name VARCHAR(500) NOT NULL,
        ///  PRIMARY KEY (Id)
        ///) ENGINE=InnoDB DEFAULT CHARACTER SET utf8mb4 COLLATE `utf8mb4_unicode_ci`;
        ///
        ///insert into player_service_state (Id, Name) values (0, &apos;UpToDate&apos;);
        ///insert into player_service_state (Id, Name) values (1, &apos;SendingLogs&apos;);
        ///insert into player_service_state (Id, Name) values (2, &apos;Downloading&apos;);
        ///
        ///create table player_player_service_state_relations (
        ///  PlayerId VARCHAR(36 [rest of string was truncated]&quot;;.
        /// </summary>
        internal static string update75 {
            get {
                return ResourceManager.GetString("update75", resourceCulture);
            }
        }
    }
}
