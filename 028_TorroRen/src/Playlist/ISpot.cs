/*
 * A booked slot with a bundle of designs; GetExecution combines a selector with fade-out and
 * cross-fade values to yield an IExecution.
 */
using System;
using System.Collections.Generic;

namespace TorroRen.Playlist
{
	public interface ISpot
	{
		IEnumerable<IDesign> Bundle { get; }

		Guid BookingID { get; }

		Int32 DurationS { get; }

		IExecution GetExecution(IDesignSelector selector, Int32 fadeOut, Int32 fadeCross);
	}
}
