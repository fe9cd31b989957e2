/*
 * One playable design in a bundle, with its duration in milliseconds, unlike the second-based
 * durations of spots and executions.
 */
using TorroRen.Library;
using System;

namespace TorroRen.Playlist
{
	public interface IDesign
	{
		Guid DesignID { get; }

		Guid BundleID { get; }

		Int32 BundleOrder { get; }

		String URN { get; }

		int DurationMs { get; }

		String Checksum { get; }

		MediaType MediaType { get; }

		String ToString();
	}
}
