/*
 * One resolved play of a design, with its duration, fade-out and cross-fade all in seconds.
 */
using System;

namespace TorroRen.Playlist
{
	public interface IExecution
	{
		IDesign Design { get; }

		Int32 DurationS { get; }

		Int32 FadeOutDurationS { get; }

		Int32 FadeCrossDurationS { get; }
	}
}
