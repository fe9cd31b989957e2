/*
 * Requests updates on the configured channel. When a response carries a revision above the running
 * API revision, it downloads the update file into the update directory through the download
 * service. Initialise loads the update manager that supplies the channel, so it must run before
 * GetRequest. A response naming a different update cancels the pending download and starts the new
 * one. A file already on disk is not fetched again.
 */
using Agatha.Common;
using TorroRen.Addins;
using TorroRen.Common;
using TorroRen.Download;
using TorroRen.Environment;
using TorroRen.Logging;
using TorroRen.ServiceStack;
using System;
using System.IO;
using System.Reflection;

namespace TorroRen.Update
{
    public class UpdateService : IRequiredService
    {
        private static readonly ILogger logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private IUpdateManager updateManager;
        /// <summary>
        /// The update being downloaded, or null. It stays set after the download completes, so a
        /// later response with the same ID starts nothing new.
        /// </summary>
        private IFile updateFile;

        
        public UpdateService()
        {
            
        }


        #region IService

        string IService.ServiceName { get { return "TorroRen.Player.UpdateService"; } }

        #endregion

        #region IInitialisable

        void IInitialiseService.Initialise()
        {
            updateManager = ExtensionLoader.LoadExtension<IUpdateManager>("/TorroRen/Player/UpdateManager", typeof(UpdateManager));
            updateManager.Initialise();
        }

        #endregion

        #region IRequestResponseService

        Request IRequestResponseService.GetRequest()
        {
            return new UpdateRequest { Channel = updateManager.UpdateChannel };
        }

        void IRequestResponseService.OnResponse(Response response)
        {
            var updateResponse = (UpdateResponse)response;
            // Compares only VersionNumber with the Revision part of the API version. For example,
            // VersionNumber 42 against Revision 41 starts the update, while 41 or lower does
            // nothing.
            if(updateResponse.VersionNumber > Application.APIVersion.Revision)
            {
                logger.InfoFormat("Update required, pending version {0}.{1}", updateResponse.Version, updateResponse.VersionNumber);
                //if we've already got a downloading file, and it's not the same as this version
                if(updateFile!=null && updateFile.FileID != updateResponse.UpdateID)
                {
                    //cancel that update
                    ServiceManager.DownloadService.OnFileDownloaded -= HandleOnFileDownloaded;
                    ServiceManager.DownloadService.CancelDownload(updateFile);
                    // Clearing the field lets the block below start the newer download.
                    updateFile = null;
                }
                if(updateFile == null)
                {
                    //check to see if we have already downloaded it
                    string downloadPath = Path.Combine(Paths.UpdateDirectory, updateResponse.URI);
                    // The URI comes from the response and may hold .. segments or a rooted path,
                    // which Path.Combine would let escape the update directory. Such responses are
                    // dropped without downloading.
                    if(!IsInUpdateDirectory(downloadPath))
                    {
                        logger.InfoFormat("Update location {0} is outside the update directory, ignoring", updateResponse.URI);
                        return;
                    }
                    if(!System.IO.File.Exists(downloadPath))
                    {
                        //download the file
                        var downloadLocation = new Uri(downloadPath);
                        updateFile = new TorroRen.Download.File(updateResponse.UpdateID, downloadLocation, updateResponse.URI);
                        ServiceManager.DownloadService.OnFileDownloaded += HandleOnFileDownloaded;
                        ServiceManager.DownloadService.DownloadFile(updateFile);
                    }
                }
            }
        }

        
        /// <summary>
        /// Resolves both paths to full form and checks for a case-insensitive prefix, using the
        /// current directory when UpdateDirectory is empty. The trailing separator stops a sibling
        /// such as updates2 from matching updates.
        /// </summary>
        private static bool IsInUpdateDirectory(string path)
        {
            string baseDirectory = string.IsNullOrEmpty(Paths.UpdateDirectory)
                ? Directory.GetCurrentDirectory()
                : Path.GetFullPath(Paths.UpdateDirectory);
            if(!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDirectory += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase);
        }

        private void HandleOnFileDownloaded(object sender, FileDownloadEventArgs e)
        {
            // This is a reference comparison, so only the File instance this service created
            // counts and events for other files are ignored.
            if(e.File == updateFile)
            {
                ServiceManager.DownloadService.OnFileDownloaded -= HandleOnFileDownloaded;
                logger.InfoFormat("Update downloaded: {0}", updateFile.Target);
            }
        }
        #endregion

    }
}
