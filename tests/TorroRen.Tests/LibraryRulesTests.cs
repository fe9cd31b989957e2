/*
 * Unit tests of scheduling rules: a timesheet validator that rejects each broken field, a program
 * comparison that ignores the name but follows reel order, and a weekday bit mask that checks days
 * and prints short names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hyena;
using Playlist.Data;
using TorroRen.CMS.Validators;
using TorroRen.Common;
using Xunit;
using DTO = DbLayer.DTO;

public class LibraryRulesTests
{
	/// <summary>
	/// Builds an item that passes validation: it starts yesterday, ends in ten days, runs 3600 to
	/// 7200 seconds at 50 percent on every weekday. The caller may then break one field.
	/// </summary>
	static TimesheetItem Item (Action<TimesheetItem> change = null)
	{
		var item = new TimesheetItem {
			Start = DateTimeUtil.ToTimeT (DateTime.Today.AddDays (-1)),
			End = DateTimeUtil.ToTimeT (DateTime.Today.AddDays (10)),
			StartTimeS = 3600, EndTimeS = 7200, Percent = 50,
			WeekDays = DTO.DaysOfTheWeek.All, Reels = new List<TimesheetReelItem> ()
		};
		change?.Invoke (item);
		return item;
	}

	[Fact]
	public void TimesheetValidatorRefusesEachBrokenRule ()
	{
		var validator = new TimesheetItemValidator ();
		Assert.True (validator.Validate (Item ()).IsValid);
		Assert.False (validator.Validate (Item (x => x.End = x.Start - 1)).IsValid);
		Assert.False (validator.Validate (Item (x => x.EndTimeS = x.StartTimeS - 1)).IsValid);
		Assert.False (validator.Validate (Item (x => x.Percent = 101)).IsValid);
		Assert.False (validator.Validate (Item (x => x.WeekDays = DTO.DaysOfTheWeek.None)).IsValid);
		// The last slot of the last day has passed.
		Assert.False (validator.Validate (Item (x => x.End = DateTimeUtil.ToTimeT (DateTime.Today.AddDays (-1)))).IsValid);
	}

	[Fact]
	public void SameProgramComparesScheduleAndReelsInOrder ()
	{
		var reelA = new TimesheetReelItem { BundleID = Guid.NewGuid (), Skip = 2 };
		var reelB = new TimesheetReelItem { BundleID = Guid.NewGuid (), Skip = 3 };
		var a = Item (x => x.Reels = new List<TimesheetReelItem> { reelA, reelB });
		// The copy differs only in Name and still counts as the same program.
		var copy = new TimesheetItem (a) { Name = "other name" };
		Assert.True (a.SameProgram (copy));
		// The same reels in swapped order make a different program.
		Assert.False (a.SameProgram (Item (x => x.Reels = new List<TimesheetReelItem> { reelB, reelA })));
		Assert.False (a.SameProgram (Item (x => { x.Percent = 60; x.Reels = a.Reels; })));
	}

	[Fact]
	public void DayMaskMapsSundayApart ()
	{
		// DayOfWeek.Sunday is 0 in .NET, so Checked has to map it to its own flag bit.
		int mask = (int)(DaysOfTheWeek.Monday | DaysOfTheWeek.Sunday);
		Assert.True (mask.Checked (DayOfWeek.Sunday));
		Assert.True (mask.Checked (DayOfWeek.Monday));
		Assert.False (mask.Checked (DayOfWeek.Saturday));
		Assert.Equal ("Пн Вс", ((DaysOfTheWeek)mask).ToStringShort ());
	}
}
