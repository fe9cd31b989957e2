/*
 * Disposable player identity contract with an ID, hardware key, primary MAC and a nullable,
 * settable UTC last check-in time.
 */
using System;

namespace TorroRen.Player
{
	public interface IPlayerManager : IDisposable
	{
		Guid PlayerID { get; }

		string HardwareKey { get; }

		string PrimaryMACAddress { get; }

		DateTime? LastCheckInUtc { get; set; }

		void Initialise();
	}
}
