/*
 * Plain record of one logged event: event and source identifiers, numeric log, level and code,
 * data and exception text, logged time.
 */
using System;

namespace DbLayer.DTO
{
	public sealed class EventLog
    {
		public Guid EventID { get; set; }

		public Guid SourceID { get; set; }

		public int Log { get; set; }

		public int Level { get; set; }

		public int Code { get; set; }

		public string Data { get; set; }

		public string Exception { get; set; }

		public long LoggedUtc { get; set; }
    }
}
