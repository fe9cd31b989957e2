/*
 * Contract for a view that offers tags to choose, raising RaiseTagsAdded with the chosen tags and
 * RaiseViewClosed when it closes.
 */
using EventHandlerExtensions;
using System;
using System.Collections.Generic;

namespace BundleSettings {
	public interface IControllableMediaBaseView
	{
		IEnumerable<string> SelectedTags { get; }

		event EventHandler<EventArgs<IEnumerable<string>>> RaiseTagsAdded;
		event EventHandler<EventArgs> RaiseViewClosed;

		void CloseView();
		void ShowView();
	}
}
