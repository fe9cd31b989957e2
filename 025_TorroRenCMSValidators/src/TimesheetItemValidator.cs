/*
 * Checks a TimesheetItem with five whole-item rules: ordered dates and daily times, a percent from
 * 0 to 100, a nonzero WeekDays value, and an end moment not yet passed.
 */
using System;
using FluentValidation;
using Hyena;
using Playlist.Data;

namespace TorroRen.CMS.Validators
{
  public class TimesheetItemValidator : AbstractValidator<TimesheetItem>
  {
    #region Constructors

    public TimesheetItemValidator()
    {
      // validation rules
      RuleFor(timesheetItem => timesheetItem)
        .Must(x => x.End >= x.Start);
      RuleFor(timesheetItem => timesheetItem)
        .Must(x => x.StartTimeS <= x.EndTimeS);
      RuleFor(timesheetItem => timesheetItem)
        .Must(x => x.Percent >= 0 && x.Percent <= 100);
      RuleFor(timesheetItem => timesheetItem)
        .Must(x => x.WeekDays != 0);
      // End is cut to its date before EndTimeS seconds are added, so 3600 means 01:00 that day;
      // comparing against DateTime.Now means one item can pass today and fail later.
      RuleFor(timesheetItem => timesheetItem)
        .Must(x =>
          DateTimeUtil.FromTimeT(x.End).Date.Add(TimeSpan.FromSeconds(x.EndTimeS)) >= DateTime.Now);
    }

    #endregion Constructors
  }
} // end of namespace TorroRen.CMS.Validators
