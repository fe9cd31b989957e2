/*
 * Wraps a ReelRecordData DTO and exposes its fields as properties, converting stored values on
 * each access: dates as time_t through Hyena's DateTimeUtil, times of day as seconds and duration
 * as milliseconds. Weekday and five-minute flags are held in separate bool arrays. They are synced
 * with the DTO's Weekdays and Min5Mask bitmasks only through ReelData: its getter packs the arrays
 * into the masks and its setter unpacks them.
 */
using System;
using Hyena;

namespace TorroRen.CMS
{
	public class ReelRecord
	{
        private DbLayer.DTO.ReelRecordData _Reel;

		/// <summary>
		/// Index c matches bit c of the Weekdays mask; ReelData reads indices 0 to 6, so an
		/// assigned array needs at least seven entries.
		/// </summary>
		private bool[] _Weekdays = new bool[7];
		/// <summary>
		/// Index c matches bit c of Min5Mask; ReelData reads and writes indices 0 to 11.
		/// </summary>
		private bool[] _FiveMinute = new bool[12];

        public Guid ReelRecordID {
            get {
                return _Reel.ReelRecordID;
            }
            set {
                _Reel.ReelRecordID = value;
            }
        }
        public Guid BundleID {
            get {
                return _Reel.BundleID;
            }
            set {
                _Reel.BundleID = value;
            }
        }
        public string Name {
            get {
                return _Reel.Name;
            }
            set {
                _Reel.Name = value;
            }
        }
        public Guid PlayerID {
            get {
                return _Reel.PlayerID;
            }
            set {
                _Reel.PlayerID = value;
            }
        }
		public DateTime FromDate {
			get {
                    return DateTimeUtil.FromTimeT(_Reel.Start);
            }
			set {
                _Reel.Start = DateTimeUtil.ToTimeT(value);
            }
        }

		public DateTime ToDate {
			get {
                return DateTimeUtil.FromTimeT(_Reel.End);
            }
			set {
                _Reel.End = DateTimeUtil.ToTimeT(value);
            }
        }

		public TimeSpan FromTime {
			// Stored as seconds since midnight, so 3600 reads back as 01:00; the setter's int cast
			// drops fractional seconds.
			get { return new TimeSpan(0, 0, _Reel.StartTimeS); }
			set { _Reel.StartTimeS = (int)value.TotalSeconds; }
        }

		public TimeSpan ToTime {
			get { return new TimeSpan(0, 0, _Reel.EndTimeS); }
			set { _Reel.EndTimeS = (int)value.TotalSeconds; }
        }

        public int Order {
            get {
                return _Reel.PlayOrder;
            }
            set {
                _Reel.PlayOrder = value;
            }
        }

		public bool Archived {
            get {
                return _Reel.Archived;
            }
            set {
                _Reel.Archived = value;
            }
        }

		public bool[] Weekdays {
			get { return _Weekdays; }
			set { _Weekdays = value; }
		}

		public bool[] FiveMinute {
			get { return _FiveMinute; }
			set { _FiveMinute = value; }
        }

		public string URN {
	        get { return _Reel.URN; }
	        set { _Reel.URN = value; }
		}

		public TimeSpan Duration {
			get { return TimeSpan.FromMilliseconds(_Reel.DurationMs); }
			set { _Reel.DurationMs = (long)value.TotalMilliseconds; }
		}

        public DbLayer.DTO.ReelRecordData ReelData {
            get {
                // m is the bit for index c and doubles each step, so c = 2 gives m = 4.
                int c=0, m = 1;

                // Both masks are cleared before ORing so bits from the DTO's earlier values do not
                // survive.
                _Reel.Weekdays = 0;
                _Reel.Min5Mask = 0;

                for (; c < 7; ++c) {
                    _Reel.Weekdays |= _Weekdays[c] ? m : 0;
                    _Reel.Min5Mask |= _FiveMinute[c] ? m : 0;
                    m <<= 1;
                }

                // c and m carry on from the first loop, so Min5Mask bits 7 to 11 are set here;
                // FiveMinute[0] and [11] alone give 1 | 2048 = 2049.
                for (; c < 12; ++c) {
                    _Reel.Min5Mask |= _FiveMinute[c] ? m : 0;
                    m <<= 1;
                }
                return _Reel;
            }
            set {
                _Reel = value;

                int m = 1, c = 0;
                for (; c < 7; ++c) {
                    // Comparing with m tests just the single bit for index c.
                    _Weekdays[c] = ((_Reel.Weekdays & m) == m);
                    _FiveMinute[c] = ((_Reel.Min5Mask & m) == m);
                    m <<= 1;
                }

                for (;c<12;++c) {
                    _FiveMinute[c] = ((_Reel.Min5Mask & m) == m);
                    m <<= 1;
                }
            }
        }

        public ReelRecord ()
		{
            _Reel = new DbLayer.DTO.ReelRecordData();
		}

		/// <summary>
		/// Fields other than URN and duration keep the DTO's defaults.
		/// </summary>
		public ReelRecord (string urn, TimeSpan duration)
		{
            _Reel = new DbLayer.DTO.ReelRecordData();
            _Reel.URN = urn;
			_Reel.DurationMs = (long)duration.TotalMilliseconds;
		}

        public ReelRecord(DbLayer.DTO.ReelRecordData reel)
		{
            // Goes through the ReelData setter so the flag arrays are filled from the masks.
            ReelData = reel;
		}
	}
}
