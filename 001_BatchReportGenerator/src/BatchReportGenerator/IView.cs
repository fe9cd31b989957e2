/*
 * Contract a presenter can drive. The view reports toggles as (player id, new state) pairs, along
 * with date changes and generation start, cancel and close. It accepts players, status text and
 * progress.
 */
using System;
using System.Collections.Generic;
using EventHandlerExtensions;

namespace BatchReportGenerator
{
	public interface IView
	{
		event EventHandler<EventArgs<Tuple<Guid, bool>>> CheckedChanged;
		event EventHandler<EventArgs<Tuple<Guid, bool>>> RaoChanged;
		event EventHandler<EventArgs<Tuple<Guid, bool>>> VoisKimChanged;
		event EventHandler<EventArgs<DateTime>> DateFromChanged;
		event EventHandler<EventArgs<DateTime>> DateToChanged;
		event EventHandler<EventArgs> GenerationCommited;
		event EventHandler<EventArgs> GenerationCancelled;
		event EventHandler<EventArgs> ViewClosed;
		List<PlayerInfoEx> Players {get;set;}
		string StatusText{ get; set; }
		double PercentText { get; set; }
		void EnableControls();
		void DisableControls();
	}
}
