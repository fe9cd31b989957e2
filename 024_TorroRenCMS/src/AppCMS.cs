/*
 * Static entry point and shared service holder of a GTK desktop CMS client. Main reads app
 * settings, may self-update, and loads feature flags. It then builds the database connection, CRM
 * provider, geocoder and managers on a background delegate, pumping GTK events so a wait window
 * stays responsive. Next it shows the login window; a successful login installs a claims principal
 * on the GUI thread and opens the main window. Other code reaches the shared services through
 * static properties, several created lazily on first access, and errors appear as modal dialogs
 * that can also stop the GTK loop.
 */
namespace TorroRen.CMS
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data.Common;
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Principal;

    using Authorization;

    using CMSMySQLLayer;

    using CrmDataProvider;

    using DbLayer.Interface;

    using ExternalMediaPlayerCore;

    using Gtk;

    using MediaBase.Core;

    using NLog;

    using TorroRen.CMS.PlayLogsClient;

    using RattleSnake.Core;
    using RattleSnake.Core.Interfaces;

    using Application = Gtk.Application;

    internal static class AppCMS
    {

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Written on the background initialization delegate in Main and read from the GUI thread
        /// afterwards; volatile makes that write visible across the threads. Assigned once, since
        /// both InitDb overloads return early when it is already set.
        /// </summary>
        private static volatile IDatabase _db;

        /// <summary>
        /// Keeps login and password between runs: Main loads it to prefill the login window, and
        /// OnLogged saves to it when the login window asks for that.
        /// </summary>
        private static ICmsIdentityStorageService _storageService = new CmsIdentityStorageService();

        private static BundleManager _bm;

        private static MainWindow _mainWin;

        private static Dictionary<Guid, string> _copyrightTypes = null;

        private static ClientsManager _cm;

        private static RequestsManager _rm;

        private static MediaBaseClient _mbClient;

        private static CPlayLogsClient _playLogsClient;

        /// <summary>
        /// Media server address read from MediaServerUri in Main; ConnectMediabase uses it each
        /// time the client is created again.
        /// </summary>
        private static string _mediaBaseUri;

        /// <summary>
        /// Download base URL from FileDownloadUrl, which Main makes end in a slash so relative file
        /// paths can be appended directly.
        /// </summary>
        public static string BaseMediaUri { get; private set; }

        /// <summary>
        /// Single-column GTK store of company names sorted ascending; created only when all three
        /// CRM settings are present, otherwise null, and filled by RefreshCompanies.
        /// </summary>
        public static ListStore CompaniesList { get; private set; }

        public static string CustomPlayerPath { get; private set; }

        /// <summary>
        /// Set only when both FileDownloadUrl and CustomPlayerPath are configured; null otherwise.
        /// </summary>
        public static ExternalMediaPlayer MediaPlayer { get; private set; }

        public static ICrmDataProvider CrmDataProvider { get; private set; }

        public static GeoProviderBase.Geocoder Geocoder { get; private set; }

        public static IDatabase Db => _db;

        /// <summary>
        /// The first read loads the types from the database into a new dictionary; later reads
        /// return that cached instance, so database changes after the first read are not seen. Db
        /// must already be initialized when this is first read.
        /// </summary>
        public static Dictionary<Guid, string> CopyrightTypes
        {
            get
            {
                return _copyrightTypes
                       ?? (_copyrightTypes = new Dictionary<Guid, string>(Db.CopyrightTypes.GetCopyrightTypes()));
            }
        }

        public static BundleManager Bm => _bm;

        public static MainWindow MainWin => _mainWin;

        public static ClientsManager Cm => _cm;

        /// <summary>
        /// Created on first access rather than during startup.
        /// </summary>
        public static RequestsManager Rm => _rm ?? (_rm = new RequestsManager());

        /// <summary>
        /// Returns null whenever the Mediabase feature flag is off, so callers must handle null.
        /// </summary>
        public static MediaBaseClient Mediabase
        {
            get
            {
                if (!EnableMediabase)
                {
                    return null;
                }

                // Each access pings the existing client. When there is no client or the ping
                // fails, ConnectMediabase runs. If that reconnect fails, _mbClient keeps its
                // previous value, possibly null, and that value is returned.
                if (_mbClient == null || !_mbClient.Ping())
                {
                    ConnectMediabase();
                }

                return _mbClient;
            }
        }

        /// <summary>
        /// Built from the PlayLogsServerUri setting on first access and reused afterwards.
        /// </summary>
        public static CPlayLogsClient PlayLogsClient
        {
            get
            {
                return _playLogsClient
                       ?? (_playLogsClient =
                               new CPlayLogsClient(ConfigurationManager.AppSettings["PlayLogsServerUri"]));
            }
        }

        public static bool EnableClients { get; private set; }

        public static bool EnableMediabase { get; private set; }

        /// <summary>
        /// Opens the database from a full connection string and runs schema migration right away,
        /// so later queries see the migrated schema. Once _db is set, further calls do nothing.
        /// </summary>
        private static void InitDb(string connectionString)
        {
            Logger.Debug("Initializing database connection");

            if (_db != null)
            {
                return;
            }

            // The connection string itself is not logged because it can carry the password.
            Logger.Debug("ConnectString=<hidden>");

            _db = new Database(connectionString);
            new DbMigration(_db).Migrate();
        }

        /// <summary>
        /// Builds the connection from separate settings. The 3306 port default applies only when
        /// the argument is omitted; Main always passes the DbPort setting.
        /// </summary>
        private static void InitDb(
            string server,
            string dbname,
            string user,
            string password,
            string port = "3306")
        {
            Logger.Debug("Initializing database connection");

            if (_db != null)
            {
                return;
            }

            // Only host, database and user are logged; the password is masked.
            Logger.Debug("ConnectString={0}, {1}, {2}, {3}", server, dbname, user, "***");

            _db = new Database(server, dbname, user, password, port);
            new DbMigration(_db).Migrate();
        }

        /// <summary>
        /// Logs at fatal level and shows a modal connection-error dialog with the exception message
        /// and stack trace, blocking until it is closed. Unless noQuit is true, it then calls
        /// Application.Quit, so by default a connection error ends the GTK loop.
        /// </summary>
        public static void ReportError(Exception ex, bool noQuit = false)
        {
            Logger.Fatal("Report connection error", ex);

            var md = new MessageDialog(
                null,
                DialogFlags.Modal,
                MessageType.Error,
                ButtonsType.Close,
                false,
                "Ошибка подключения к серверу " + ex.Message + ex.StackTrace);
            md.Run();
            md.Destroy();

            if (!noQuit)
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// Unlike ReportError, it keeps the application running by default. Without a custom
        /// message it shows a fixed file-not-found text for FileNotFoundException, or the exception
        /// message for anything else. With a custom message, the exception message is appended
        /// after a space unless appendExMessage is false.
        /// </summary>
        public static void ReportCommonError(
            Exception ex,
            string message = null,
            bool noQuit = true,
            bool appendExMessage = true)
        {
            Logger.Error("Report common error", ex);

            MessageDialog md;
            if (string.IsNullOrEmpty(message))
            {
                message = ex is System.IO.FileNotFoundException ? "Файл не найден на сервере" : ex.Message;
                md = new MessageDialog(
                    null,
                    DialogFlags.Modal,
                    MessageType.Error,
                    ButtonsType.Close,
                    message);
            }
            else
            {
                md = new MessageDialog(
                    null,
                    DialogFlags.Modal,
                    MessageType.Error,
                    ButtonsType.Close,
                    message + (appendExMessage ? " " + ex.Message : string.Empty));
            }

            md.SetPosition(WindowPosition.Center);
            md.Run();
            md.Destroy();

            if (!noQuit)
            {
                Application.Quit();
            }
        }

        [STAThread]
        public static void Main()
        {
            Logger.Debug("Starting CMS...");

            // GTK must be initialized before Xwt is bound to the GTK toolkit and before any window
            // or dialog is created, including the error dialogs used below.
            Application.Init();
            Xwt.Application.Initialize(Xwt.ToolkitType.Gtk);

            // Both unhandled-exception handlers log the exception and show the permission dialog
            // when the inner exception is a SecurityException; neither stops the process itself.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            GLib.ExceptionManager.UnhandledException += delegate(GLib.UnhandledExceptionArgs eArgs)
                                                            {
                                                                if (eArgs == null)
                                                                {
                                                                    throw new ArgumentNullException("eArgs");
                                                                }

                                                                var exception =
                                                                    eArgs.ExceptionObject
                                                                    as Exception;
                                                                if (exception == null)
                                                                {
                                                                    throw new ArgumentNullException("exception");
                                                                }

                                                                if (exception.InnerException
                                                                    is System.Security.SecurityException)
                                                                {
                                                                    ShowSecurityMessage();
                                                                }

                                                                // For a non-terminating exception the blank word
                                                                // leaves a double space in the text, e.g. "GLib
                                                                // unhandled  exception".
                                                                var message =
                                                                    string.Format(
                                                                        "GLib unhandled {0} exception",
                                                                        eArgs.IsTerminating ? "terminating" : "");
                                                                Logger.Error(exception, message);
                                                            };

            WaitWindow waitWindow;
            // Media settings are optional: an exception here is reported without quitting, and
            // startup goes on.
            try
            {
                BaseMediaUri = ConfigurationManager.AppSettings["FileDownloadUrl"];
                string playerPath = ConfigurationManager.AppSettings["CustomPlayerPath"];

                // The player is configured only when a download URL exists, so a player path alone
                // is ignored. Example: a value ending in "files" gets a slash appended and becomes
                // "files/".
                if (!string.IsNullOrEmpty(BaseMediaUri))
                {
                    if (!BaseMediaUri.EndsWith("/", StringComparison.InvariantCultureIgnoreCase))
                    {
                        BaseMediaUri += "/";
                    }

                    Logger.Debug("Config variable BaseMediaURI={0}", BaseMediaUri);
                    
                    if (!string.IsNullOrEmpty(playerPath))
                    {
                        CustomPlayerPath = playerPath;
                        Logger.Debug("Config variable CustomPlayerPath={0}", CustomPlayerPath);

                        MediaPlayer = new ExternalMediaPlayer(CustomPlayerPath, null);
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, true);
            }

            Logger.Debug("Loading configuration...");

            // AppSettings returns null for missing keys; whether connectionString is empty decides
            // below which InitDb overload runs.
            string dbHost = ConfigurationManager.AppSettings["DbHost"];
            string dbName = ConfigurationManager.AppSettings["DbName"];
            string dbLogin = ConfigurationManager.AppSettings["DbLogin"];
            string dbPassword = ConfigurationManager.AppSettings["DbPassword"];
            string dbPort = ConfigurationManager.AppSettings["DbPort"];
            string crmApiId = ConfigurationManager.AppSettings["FreshCrmApiId"];
            string crmApiPassword = ConfigurationManager.AppSettings["FreshCrmApiPassword"];
            string crmBaseUrl = ConfigurationManager.AppSettings["FreshCrmBaseUrl"];
            string connectionString = ConfigurationManager.AppSettings["ConnectionString"];

            Logger.Debug("Config variable FreshCrmApiId={0}", crmApiId);
            // The CRM password is never logged, only a mask when it is set.
            Logger.Debug("Config variable FreshCrmApiPassword={0}", string.IsNullOrEmpty(crmApiPassword) ? string.Empty : "***");
            Logger.Debug("Config variable FreshCrmBaseUrl={0}", crmBaseUrl);

            _mediaBaseUri = ConfigurationManager.AppSettings["MediaServerUri"];
            Logger.Debug("Config variable MediaServerUri={0}", _mediaBaseUri);

            // Runs before any service connects. When Execute reports an applied update, the
            // process exits here with code 0.
            AutoUpdate();

            // Flags must be loaded before anything reads Mediabase, which returns null while
            // EnableMediabase is false.
            LoadFeaturesEnableConfig();

            Logger.Debug("Connecting to server...");

            waitWindow = new WaitWindow(false) {Message = "Подключение к серверу..."};
            try
            {
                waitWindow.ShowAll();

                // Runs off the GUI thread and returns its exception instead of throwing, so the
                // failure can be rethrown on the GUI thread after EndInvoke.
                Func<Exception> initServicesAsync = delegate
                {
                    try
                    {
                        // A non-empty ConnectionString setting wins over the separate host, name,
                        // login, password and port settings.
                        if (string.IsNullOrEmpty(connectionString))
                        {
                            InitDb(
                                dbHost,
                                dbName,
                                dbLogin,
                                dbPassword,
                                dbPort);
                        }
                        else
                        {
                            InitDb(connectionString);
                        }

                        // The CRM provider and company list are created only when id, password and
                        // base URL are all set; otherwise CrmDataProvider stays null and
                        // RefreshCompanies only logs.
                        if (!string.IsNullOrEmpty(crmApiId) &&
                            !string.IsNullOrEmpty(crmApiPassword) &&
                            !string.IsNullOrEmpty(crmBaseUrl))
                        {
                            CrmDataProvider = new FreshCrmData.FreshCrmDataProvider(
                                crmApiId,
                                crmApiPassword,
                                crmBaseUrl);
                            CompaniesList = new ListStore(typeof(string));
                            CompaniesList.SetSortColumnId(0, SortType.Ascending);
                        }

                        // Reached only when InitDb did not throw, so on a failed connection the
                        // geocoder and managers stay null.
                        Geocoder = GeoProviderBase.Geocoder.Instance;
                        _bm = new BundleManager();
                        _cm = new ClientsManager();
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return ex;
                    }
                };

                // BeginInvoke runs the delegate on a thread-pool thread. Meanwhile this loop keeps
                // draining pending GTK events, so the wait window keeps repainting while the GUI
                // thread waits for completion.
                IAsyncResult initServicesAsyncResult = initServicesAsync.BeginInvoke(null, null);
                while (!initServicesAsyncResult.IsCompleted)
                {
                    while (Application.EventsPending())
                    {
                        Application.RunIteration();
                    }
                }

                // EndInvoke yields the delegate's result. A non-null exception is rethrown here,
                // so the handlers below choose between the quitting connection dialog and the
                // plain error dialog.
                Exception initServicesAsyncEx = initServicesAsync.EndInvoke(initServicesAsyncResult);
                if (initServicesAsyncEx != null)
                {
                    throw initServicesAsyncEx;
                }

                // Stored credentials prefill the login window when present; otherwise it opens
                // empty.
                var identity = _storageService.Load();
                var loginWindow = identity == null ? new LoginWindow() : new LoginWindow(identity.Login, identity.Password);
                loginWindow.DeleteEvent += OnDeleteEvent;
                loginWindow.Logged += OnLogged;
                loginWindow.Show();
                waitWindow.Destroy();

                // Blocks in the GTK main loop until Application.Quit is called, for example from
                // OnDeleteEvent or from ReportError with noQuit false.
                Application.Run();

                Logger.Debug("CMS close");
            }
            catch (DbException ex)
            {
                // Database errors go to ReportError with noQuit false. Other errors go to
                // ReportCommonError, which keeps noQuit true by default. After either dialog, Main
                // returns.
                waitWindow.HideAll();
                ReportError(ex, false);
            }
            catch (Exception ex)
            {
                waitWindow.HideAll();
                ReportCommonError(ex);
            }
        }

        /// <summary>
        /// Logs domain-level unhandled exceptions with a terminating marker and shows the
        /// permission dialog when the inner exception is a SecurityException.
        /// </summary>
        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex == null)
            {
                throw new ArgumentNullException("exception");
            }

            if (ex.InnerException is System.Security.SecurityException)
            {
                ShowSecurityMessage();
            }

            var message = string.Format("Domain unhandled {0} exception", e.IsTerminating ? "terminating" : "");
            Logger.Error(ex, message);
        }

        /// <summary>
        /// Shows a centered modal permission-denied dialog and waits for OK; it neither logs nor
        /// quits.
        /// </summary>
        private static void ShowSecurityMessage()
        {
            string message = "Недостаточно прав для выполнения этой операции";
           
                var md = new MessageDialog(
                    null,
                    DialogFlags.Modal,
                    MessageType.Error,
                    ButtonsType.Ok,
                    message);

                md.SetPosition(WindowPosition.Center);
                md.Run();
                md.Destroy();
        }

        /// <summary>
        /// Closing the login window stops the GTK loop, which lets Main return.
        /// </summary>
        private static void OnDeleteEvent(object sender, DeleteEventArgs a)
        {
            Application.Quit();
        }

        /// <summary>
        /// Runs after a successful login: it installs the identity as principal, opens the main
        /// window, and stores the credentials if asked.
        /// </summary>
        private static void OnLogged(object sender, LoggedEventArgs e)
        {
            var ucp = new ClaimsPrincipal(e.CmsIdentity);

            // The claims principal becomes the principal of the GTK thread, where the permission
            // checks for the rest of the session run. (Mono refuses SetThreadPrincipal once a
            // principal was read.)
            System.Threading.Thread.CurrentPrincipal = ucp;

            // The principal is set before the main window is built, so code running while
            // MainWindow is constructed already sees the logged-in identity.
            _mainWin = new MainWindow();
            _mainWin.Show();

            // Nothing is saved when MustSave is false.
            if (e.MustSave)
            {
                _storageService.Save(e.CmsIdentity);
            }
        }

        /// <summary>
        /// Runs only when the AutoUpdate setting parses as true and no debugger is attached; a
        /// missing or unparsable value disables it.
        /// </summary>
        private static void AutoUpdate()
        {
            bool autoUpdate;
            if (bool.TryParse(ConfigurationManager.AppSettings["AutoUpdate"], out autoUpdate) &&
                autoUpdate &&
                !System.Diagnostics.Debugger.IsAttached)
            {
                try
                {
                    string nuGetUpdateUrl = ConfigurationManager.AppSettings["NuGetUpdateUrl"];
                    Logger.Debug($"Config variable NuGetUpdateUrl={nuGetUpdateUrl}");
                    // GetDirectoryName of the fixed relative path yields "log", the folder the
                    // update file logger writes into; it is created under the working directory if
                    // missing.
                    string logDirectory = System.IO.Path.GetDirectoryName("log\\update.log");
                    if (!string.IsNullOrEmpty(logDirectory) && !System.IO.Directory.Exists(logDirectory))
                    {
                        System.IO.Directory.CreateDirectory(logDirectory);
                    }

                    // Execute's result decides the outcome: true ends the process with code 0
                    // before any window is shown, and false lets startup continue.
                    var test = AppUpdateFactory.Setup(
                        config =>
                            {
                                config
                                    .Update("TorroRen.CMS", nuGetUpdateUrl)
                                    .OverwriteContentFiles()
                                    .UseLogger(new FileLogger(Level.Info, "log\\update.log"))
                                    .RelaunchSelfAfterUpdate().DoNotBackup();
                            }).Execute();
                    if (test)
                    {
                        Environment.Exit(0);
                    }
                }
                catch (Exception ex)
                {
                    // Update failures are shown in a dialog but never stop startup.
                    ReportCommonError(ex, noQuit: true);
                }
            }
        }

        /// <summary>
        /// Each flag is true only when its setting parses as boolean true. Missing or unparsable
        /// values give false: "True" or "true" enable a flag, "yes" does not.
        /// </summary>
        private static void LoadFeaturesEnableConfig()
        {
            bool clientsIsEnableValue;
            EnableClients = bool.TryParse(ConfigurationManager.AppSettings["ClientsEnable"], out clientsIsEnableValue)
                            && clientsIsEnableValue;
            Logger.Debug($"Config variable ClientsEnable={EnableClients}");

            bool mediabaseIsEnableValue;
            EnableMediabase = bool.TryParse(ConfigurationManager.AppSettings["MediabaseEnable"], out mediabaseIsEnableValue)
                && mediabaseIsEnableValue;
            Logger.Debug($"Config variable MediabaseEnable={EnableMediabase}");
        }

        /// <summary>
        /// Fetches companies on a long-running task, keeping the CRM call off the GUI thread, and
        /// returns at once. The task collects names, then replaces the store contents through
        /// Application.Invoke, because the ListStore must be changed on the GTK thread. Success is
        /// logged from one continuation; a fault is shown from another in a dialog that does not
        /// quit.
        /// </summary>
        public static void RefreshCompanies()
        {
            Logger.Info("Обновление списка контрагентов...");
            Logger.Debug("Updating companies");
            if (CrmDataProvider != null)
            {
                var refreshTask = System.Threading.Tasks.Task.Factory.StartNew(
                    () =>
                        {
                            CrmDataProvider.Refresh();
                            Logger.Debug("Received {0} companies", CrmDataProvider.Companies.Count());
                            // Names are copied into a local list, so the GUI delegate works on a
                            // snapshot and does not enumerate the provider's collection.
                            var names = new List<string>();
                            foreach (Company company in CrmDataProvider.Companies)
                            {
                                names.Add(company.Name);
                            }

                            Application.Invoke(
                                delegate
                                    {
                                        Logger.Debug("Clear CompaniesList");
                                        // Clearing and then appending replaces the whole list; the
                                        // store's ascending sort column orders the new rows.
                                        CompaniesList.Clear();
                                        foreach (string name in names)
                                        {
                                            CompaniesList.AppendValues(name);
                                        }
                                    });
                        },
                    System.Threading.CancellationToken.None,
                    System.Threading.Tasks.TaskCreationOptions.LongRunning,
                    System.Threading.Tasks.TaskScheduler.Default);
                refreshTask.ContinueWith(
                    t =>
                    {
                        Logger.Info("Обновление списка контрагентов завершено");
                        Logger.Debug("Updating companies done");
                    },
                    System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion);

                // The fault dialog is marshalled to the GTK thread. refreshTask.Exception is an
                // AggregateException, so the shown message is the aggregate's.
                refreshTask.ContinueWith(
                    delegate
                        {
                            Application.Invoke(
                                delegate { ReportCommonError(refreshTask.Exception, noQuit: true); });
                        },
                    System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                Logger.Debug("Updating companies failed, check configuration (CrmDataProvider is null)");
            }
        }

        /// <summary>
        /// Creates a new MediaBaseClient on a thread-pool thread while the GUI thread pumps events
        /// behind a wait window, the same pattern Main uses at startup. It creates windows, so it
        /// must be called on the GTK thread. On failure _mbClient keeps its previous value and the
        /// error is shown without quitting.
        /// </summary>
        private static void ConnectMediabase()
        {
            Logger.Info("Подключение к медиабазе...");
            Logger.Debug("Connecting to mediabase");
            var waitWindow = new WaitWindow(false) { Message = "Подключение к серверу..." };
            waitWindow.ShowAll();

            Func<Exception> clientCreateAsync = delegate
            {
                try
                {
                    _mbClient = new MediaBaseClient(_mediaBaseUri);
                    Logger.Info("Подключение к медиабазе завершено");
                    Logger.Debug("Connecting to mediabase done");
                    return null;
                }
                catch (Exception ex)
                {
                    return ex;
                }
            };

            IAsyncResult clientCreateAsyncResult = clientCreateAsync.BeginInvoke(null, null);
            while (!clientCreateAsyncResult.IsCompleted)
            {
                while (Application.EventsPending())
                {
                    Application.RunIteration();
                }
            }

            Exception clientCreateAsyncEx = clientCreateAsync.EndInvoke(clientCreateAsyncResult);
            // The wait window is destroyed before any error dialog is shown.
            waitWindow.Destroy();
            if (clientCreateAsyncEx != null)
            {
                ReportCommonError(clientCreateAsyncEx, noQuit: true);
            }
        }
    }
}
