/*
 * Immutable pairing of an event source ID and its name, both set once in the constructor.
 */
using System;

using TorroRen.Logging;

namespace TorroRen.EventLog
{
	internal class EventSource : IEventSource
	{
		public Guid SourceID { get; private set; }
		public string Name { get; private set; }

		public EventSource(Guid sourceID, string name)
		{
			SourceID = sourceID;
			Name = name;
		}
	}
}
