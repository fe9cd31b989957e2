/*
 * Gives the process one lazily created network-info object and forwards its calls to an
 * implementation chosen by the extension loader. The first access to Instance reads two
 * comma-separated blacklist settings, one of adapter names and one of hardware addresses, and
 * passes them as token lists to that implementation's constructor. Later accesses return the same
 * object.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using TorroRen.Addins;
using TorroRen.ServiceStack;
using Mono.Addins;

namespace TorroRen.NetworkInfo
{
    class NetworkInfoManager : INetworkInfoManager
    {

		static readonly object instanceMutex = new object();
        private INetworkInfoManager networkInfoManager;
        private static NetworkInfoManager instance;


		public static NetworkInfoManager Instance{
			get{
				// The lock makes concurrent first accesses build the object only once.
				lock(instanceMutex){
				
					if (instance == null) {
						string BlacklistNames = ServiceManager.ConfigurationService.GetValue("appSettings", "NICBlacklistName");
						string BlacklistHwAddr = ServiceManager.ConfigurationService.GetValue("appSettings", "NICBlacklistHwAddr");
						List<string> BlacklistNamesTokens = null;
						List<string> BlacklistHwAddrTokens = null;
						// A missing or empty setting leaves its list null rather than empty.
						// Otherwise "eth0,wlan0" becomes ["eth0", "wlan0"], with spaces around
						// commas kept.
						if(!string.IsNullOrEmpty(BlacklistNames)){
							BlacklistNamesTokens = new List<string>(BlacklistNames.Split(','));
						}
						if(!string.IsNullOrEmpty(BlacklistHwAddr)){
							BlacklistHwAddrTokens = new List<string>(BlacklistHwAddr.Split(','));
						}
						instance = new NetworkInfoManager(BlacklistNamesTokens,BlacklistHwAddrTokens);
					}
					return instance;
				}
			}
		}

        private NetworkInfoManager(List<string> blacklistNamesTokens=null, List<string> blacklistHwAddrTokens = null)
        {
            // Looks up the extension at this add-in path with SystemNetNetworkInfoManager given as
            // the default type, and passes the two lists as constructor arguments.
            networkInfoManager = ExtensionLoader.LoadExtension<INetworkInfoManager>("/TorroRen/NetworkInfo/NetworkInfoManager", typeof(SystemNetNetworkInfoManager),new object[]{blacklistNamesTokens,blacklistHwAddrTokens});
        }

        public string GetPrimaryMacAddress()
        {
            return networkInfoManager.GetPrimaryMacAddress();
        }

        public IEnumerable<string> GetAllPhysicalMacAddresses()
        {
            return networkInfoManager.GetAllPhysicalMacAddresses();
        }
    }
}
