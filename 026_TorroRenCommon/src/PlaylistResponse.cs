/*
 * Playlist response with zone loops, spots, designs and a signature Guid. The Has* properties
 * treat a null list and an empty list alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class PlaylistResponse : BaseTorroRenResponse {
		[DataMember]
		public List<ZoneLoop> ZoneLoops { get; set; }

		[DataMember]
		public List<ZoneLoopSpot> ZoneLoopSpots { get; set; }

		[DataMember]
		public List<Design> Designs { get; set; }

		/// <summary>
		/// Order 2 places PlaylistSignature after the three lists, which have no explicit order.
		/// </summary>
		[DataMember(Order = 2)]
		public Guid PlaylistSignature { get; set; }

		/// <summary>
		/// False when ZoneLoops is null or empty, so callers can skip both checks.
		/// </summary>
		public bool HasZoneLoops {
			get { return ZoneLoops != null && ZoneLoops.Any(); }
		}

		public bool HasZoneLoopSpots {
			get { return ZoneLoopSpots != null && ZoneLoopSpots.Any(); }
		}

		public bool HasDesigns {
			get { return Designs != null && Designs.Any(); }
		}

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
