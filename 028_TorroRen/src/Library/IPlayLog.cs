/*
 * Read-only record of a play, holding its URN, bundle and play time.
 */
using System;

namespace TorroRen.Library
{
	public interface IPlayLog
	{
		Guid URN { get; }
		Guid BundleId { get; }
		DateTime Played { get; }
	}
}
