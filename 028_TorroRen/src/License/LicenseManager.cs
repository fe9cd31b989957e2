/*
 * Reads the license key from the application's appSettings when Initialise is called and returns
 * it through LicenseKey, which stays null before that call.
 */
using System.Configuration;

namespace TorroRen.License
{
    internal class LicenseManager : ILicenseManager
    {
        private string licenseKey;
        private const string LicenseKeyName = "TorroRen.LicenseKey";

        public LicenseManager() { }

        private string ReadLicensesKey()
        {
            // Yields null when the setting is absent, and no default is applied.
            return ConfigurationManager.AppSettings[LicenseKeyName];
        }

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion

        #region ILicenseManager

        public void Initialise()
        {
            licenseKey = ReadLicensesKey();
        }

        public string LicenseKey { get { return licenseKey; } }


        #endregion
    }
}
