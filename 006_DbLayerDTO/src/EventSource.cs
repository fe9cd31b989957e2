/*
 * Pairs an event source identifier with its name; no behaviour.
 */
using System;

namespace DbLayer.DTO
{
	public sealed class EventSource
	{
		public Guid SourceID { get; set; }
        public string Name { get; set; }
	}
}
