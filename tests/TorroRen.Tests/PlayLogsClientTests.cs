/*
 * Checks that CPlayLogsClient.Read returns null rather than throwing when nothing answers; Day
 * builds a one-day UTC search for one player, four items per page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroRen.CMS.PlayLogsClient;
using Xunit;

// Against the play-logs stand-in (stubs/playlogs, 127.0.0.1:18082, records in playlogs.csv).
public class PlayLogsClientTests
{
	static readonly Guid Player = new Guid ("5e1a0000-0000-4000-8000-000000000001");

	static SearchParams Day (int pageNum)
	{
		var from = new DateTime (2024, 5, 2, 0, 0, 0, DateTimeKind.Utc);
		return new SearchParams { DateFrom = from, DateTo = from.AddDays (1), PlayerIds = new List<Guid> { Player }, PageNum = pageNum, ItemsPerPage = 4 };
	}

	[Fact]
	public void ReadGivesNullWhenTheServerDoesNotAnswer ()
	{
		Assert.Null (new CPlayLogsClient ("http://127.0.0.1:18099/api").Read (Day (1)));
	}
}
