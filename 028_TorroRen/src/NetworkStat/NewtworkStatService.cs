/*
 * Counts downloaded bytes for the current day, week and month, keeps the totals in the
 * configuration service, and reports whether any configured megabyte limit has been passed.
 * Initialise must run first, loading the limits, the totals and the last-update timestamp. Until
 * it has run, AddValue ignores input and LimitExhausted returns true. Both public members take the
 * same lock and call CycleCounters to zero totals whose period has ended. AddValue also saves the
 * totals and the timestamp after each addition.
 */
using System;
using Hyena;
using TorroRen.Network;
using TorroRen.ServiceStack;
using TorroRen.Logging;
using System.Reflection;


namespace TorroRen.NetworkStat
{
	public class NewtworkStatService : IInitialiseService, IService, IRequiredService {
		public bool LimitExhausted {
			/// <summary>
			/// Thread-safe
			/// </summary>
			get {
				lock (mutex) {
					if (! _Initialized)
						return true;
					// Limits are reloaded on every read, so changed settings apply without a
					// restart.
					LoadLimits ();
					CycleCounters ();
					// Totals are in bytes and limits in megabytes. Integer division drops partial
					// megabytes, so 5.9 MB against a limit of 5 gives 5 > 5, which is false. A
					// limit of 0 turns that check off.
					return (((_DayData / 1048576) > _DayLimit && _DayLimit > 0) || ((_WeekData / 1048576) > _WeekLimit && _WeekLimit > 0) || ((_MonthData / 1048576) > _MonthLimit && _MonthLimit > 0));
				}
			}
		}

		public void Initialise ()
		{
			LoadLimits ();
			LoadData ();
			long ts;
			// If the timestamp is missing or cannot be parsed, ts stays 0, which CycleCounters
			// treats as no earlier record.
			long.TryParse (ServiceManager.ConfigurationService.GetValue ("TorroRen.Network", "NetworkService.DateTimeLimit", "0"), out ts);
			_LastTime = DateTimeUtil.FromTimeT (ts);
			_Initialized = true;
		}

		private void LoadData ()
		{
			long.TryParse (ServiceManager.ConfigurationService.GetValue ("TorroRen.Network", "NetworkService.DayData", "0"), out _DayData);
			long.TryParse (ServiceManager.ConfigurationService.GetValue ("TorroRen.Network", "NetworkService.WeekData", "0"), out _WeekData);
			long.TryParse (ServiceManager.ConfigurationService.GetValue ("TorroRen.Network", "NetworkService.MonthData", "0"), out _MonthData);
		}

		private void LoadLimits ()
		{
			int.TryParse (ServiceManager.ConfigurationService.GetValue ("TorroRen.Network", "NetworkService.DayLimit", "0"), out _DayLimit);
			int.TryParse (ServiceManager.ConfigurationService.GetValue ("TorroRen.Network", "NetworkService.WeekLimit", "0"), out _WeekLimit);
			int.TryParse (ServiceManager.ConfigurationService.GetValue ("TorroRen.Network", "NetworkService.MonthLimit", "0"), out _MonthLimit);
		}

		#region IService implementation
		public string ServiceName {
			get { return "TorroRen.NetworkStat.NetworkStatService"; }
		}
		#endregion

		/// <summary>
		/// Thread-safe
		/// </summary>
		public void AddValue (long bytes)
		{
			if (!_Initialized)
				return;
			lock (mutex) {
				CycleCounters ();
				_DayData += bytes;
				_WeekData += bytes;
				_MonthData += bytes;
				SaveData ();
				logger.DebugFormat ("downloaded bytes day - {0}, week - {1}, month - {2} ", _DayData, _WeekData, _MonthData);
			}
		}

		private void SaveData ()
		{
			ServiceManager.ConfigurationService.SetValue ("TorroRen.Network", "NetworkService.DayData", _DayData.ToString ());
			ServiceManager.ConfigurationService.SetValue ("TorroRen.Network", "NetworkService.WeekData", _WeekData.ToString ());
			ServiceManager.ConfigurationService.SetValue ("TorroRen.Network", "NetworkService.MonthData", _MonthData.ToString ());
			ServiceManager.ConfigurationService.SetValue ("TorroRen.Network", "NetworkService.DateTimeLimit", DateTimeUtil.ToTimeT (_LastTime).ToString ());
		}

		private void CycleCounters ()
		{
			var Now = DateTime.Now;
			// A zero timestamp means nothing was recorded before, so all totals restart and the
			// clock begins now.
			if (_LastTime == DateTimeUtil.FromTimeT (0)) {
				_LastTime = Now;
				_DayData = 0;
				_WeekData = 0;
				_MonthData = 0;
				return;
			}
			if (Now.Date != _LastTime.Date)
				_DayData = 0;
			// A new week starts when the weekday number drops, with Sunday as 0, or when seven or
			// more days have passed. For example, last update on Friday (5) and now Monday (1)
			// gives 1 < 5, so the total resets.
			if (Now.DayOfWeek < _LastTime.DayOfWeek || (Now.Date - _LastTime.Date).TotalDays >= 7)
				_WeekData = 0;
			// Checking the year as well keeps the same month in different years apart.
			if (Now.Year != _LastTime.Year || Now.Month != _LastTime.Month)
				_MonthData = 0;
			_LastTime = Now;
		}

		private object mutex = new object ();

		private long _DayData;
		private long _WeekData;

		private long _MonthData;

		private int _DayLimit;
		private int _WeekLimit;
		private int _MonthLimit;
		private DateTime _LastTime;

		private bool _Initialized;

		static readonly ILogger logger = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);
	}
}
