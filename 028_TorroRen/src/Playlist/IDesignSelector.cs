/*
 * Strategy that picks one design from a bundle, alongside a settable Seek integer.
 */
using System;
using System.Collections.Generic;

namespace TorroRen.Playlist
{
	public interface IDesignSelector
	{
		IDesign Select(IEnumerable<IDesign> bundle);

		Int32 Seek { get; set; }
	}
}
