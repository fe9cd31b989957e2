/*
 * Loads a license manager in Initialise, sends its key with each request, and raises LicenseBad
 * when a response says the license is not good. Initialise must run before GetRequest.
 */
using Agatha.Common;
using TorroRen.Addins;
using TorroRen.Common;
using TorroRen.ServiceStack;
using System;

namespace TorroRen.License
{
    public class LicenseService : IRequiredService
    {
        private ILicenseManager licenseManager;

        public event Action LicenseBad;



        public LicenseService()
        {

        }


        #region IService

        string IService.ServiceName { get { return "TorroRen.Player.LicenseService"; } }

        #endregion

        #region IInitialisable

        void IInitialiseService.Initialise()
        {
            licenseManager = ExtensionLoader.LoadExtension<ILicenseManager>("/TorroRen/Player/LicenseManager", typeof(LicenseManager));
            licenseManager.Initialise();
        }

        #endregion

        #region IRequestResponseService

        Request IRequestResponseService.GetRequest()
        {
            return new LicenseRequest { LicenseKey = licenseManager.LicenseKey };
        }

        void IRequestResponseService.OnResponse(Response response)
        {
            // A response of any other type makes this cast throw.
            if(!((LicenseResponse)response).LicenseGood)
            {
                // Copying the delegate first stops a handler that is removed between the null
                // check and the call from causing a null reference.
                var action = LicenseBad;
                if(action != null) action();
            }
        }

        #endregion
    }
}
