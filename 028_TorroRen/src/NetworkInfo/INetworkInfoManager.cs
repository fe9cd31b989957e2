/*
 * Contract for reading the primary MAC address and all physical MAC addresses.
 */
using System;
using System.Collections.Generic;

namespace TorroRen.NetworkInfo
{
	public interface INetworkInfoManager
	{
		String GetPrimaryMacAddress();

		IEnumerable<String> GetAllPhysicalMacAddresses();
	}
}
