/*
 * Converts between the TorroRen.Common model classes and the DbLayer.DTO classes using static
 * extension methods. Each method builds a new object by assigning members one by one, with no
 * validation or lookups. ZoneLoop and ZoneLoopSpot convert in both directions, Design only from
 * DTO to common, and PlayLog, EventLog and EventSource only from common to DTO. The methods share
 * no state and can be called in any order.
 */
using System;
using System.Linq;
using TorroRen.Common;
using DTO = DbLayer.DTO;

namespace DbLayer.DTOExtensions
{
    public static class DTOExtensions
    {
        /// <summary>
        /// Extension methods can be called on a null receiver, so a null loop reaches the first
        /// member read and throws NullReferenceException there instead of returning null.
        /// </summary>
        public static DTO.ZoneLoop ToDTO(this TorroRen.Common.ZoneLoop loop)
        {
            return new DTO.ZoneLoop
                       {
                           End = loop.End,
                           FixedSpots = loop.FixedSpots,
                           LengthS = loop.LengthS,
                           Overbookable = loop.Overbookable,
                           Start = loop.Start,
                           ZoneID = loop.ZoneID,
                           ZoneLoopID = loop.ZoneLoopID
                       };
        }

        /// <summary>
        /// This ToDTO overload goes the other way, returning the common model from a DTO. C#
        /// chooses between the two ToDTO overloads by the receiver's static type, so calling
        /// loop.ToDTO() on a DTO.ZoneLoop yields a TorroRen.Common.ZoneLoop.
        /// </summary>
        public static TorroRen.Common.ZoneLoop ToDTO(this DbLayer.DTO.ZoneLoop loop)
        {
            return new TorroRen.Common.ZoneLoop
                       {
                           End = loop.End,
                           FixedSpots = loop.FixedSpots,
                           LengthS = loop.LengthS,
                           Overbookable = loop.Overbookable,
                           Start = loop.Start,
                           ZoneID = loop.ZoneID,
                           ZoneLoopID = loop.ZoneLoopID
                       };
        }



        /// <summary>
        /// The member list matches FromDTO below, so a spot maps back member for member. A member
        /// added to either ZoneLoopSpot class needs adding to both methods, or the round trip loses
        /// it.
        /// </summary>
        public static DTO.ZoneLoopSpot ToDTO(this TorroRen.Common.ZoneLoopSpot spot)
        {
            return new DTO.ZoneLoopSpot
                       {
                           BookingID = spot.BookingID,
                           BundleID = spot.BundleID,
                           End = spot.End,
                           EndTimeS = spot.EndTimeS,
                           LengthS = spot.LengthS,
                           Order = spot.Order,
                           Start = spot.Start,
                           StartTimeS = spot.StartTimeS,
                           WeekDays = spot.WeekDays,
                           ZoneLoopID = spot.ZoneLoopID,
                           ZoneLoopSpotID = spot.ZoneLoopSpotID
                       };
        }

        public static TorroRen.Common.ZoneLoopSpot FromDTO(this DTO.ZoneLoopSpot spot)
        {
            return new TorroRen.Common.ZoneLoopSpot
                       {
                           BookingID = spot.BookingID,
                           BundleID = spot.BundleID,
                           End = spot.End,
                           EndTimeS = spot.EndTimeS,
                           LengthS = spot.LengthS,
                           Order = spot.Order,
                           Start = spot.Start,
                           StartTimeS = spot.StartTimeS,
                           WeekDays = spot.WeekDays,
                           ZoneLoopID = spot.ZoneLoopID,
                           ZoneLoopSpotID = spot.ZoneLoopSpotID
                       };
        }


        /// <summary>
        /// Design is mapped only in this direction here, carrying its bundle placement, checksum,
        /// duration and URN into the common model.
        /// </summary>
        public static  TorroRen.Common.Design FromDTO(this DbLayer.DTO.Design design)
        {
            return new TorroRen.Common.Design
                       {
                           BundleID = design.BundleID,
                           BundleOrder = design.BundleOrder,
                           Checksum = design.Checksum,
                           DesignID = design.DesignID,
                           DurationMs = design.DurationMs,
                           URN = design.URN

                       };
        }

    


        /// <summary>
        /// Only BundleID, URN and Played are carried over, and the source's BundleID is assigned to
        /// the DTO member spelled BundleId.
        /// </summary>
        public static DTO.PlayLog ToDTO(this TorroRen.Common.NewPlayLog log)
        {
            return new DTO.PlayLog
                       {
                           BundleId = log.BundleID,
                           URN = log.URN,
                           Played = log.Played
                       };
        }

        public static DTO.EventLog ToDTO(this TorroRen.Common.EventLog log)
        {
            return new DTO.EventLog
                       {
                           Code = log.Code,
                           Data = log.Data,
                           EventID = log.EventID,
                           Exception = log.Exception,
                           Level = log.Level,
                           Log = log.Log,
                           LoggedUtc = log.LoggedUtc,
                           SourceID = log.SourceID
                       };
        }

        /// <summary>
        /// Only the name and ID are mapped, which is enough for log entries to refer to their
        /// source by SourceID.
        /// </summary>
        public static DTO.EventSource ToDTO(this TorroRen.Common.EventSource source)
        {
            return new DTO.EventSource
                       {
                           Name = source.Name,
                           SourceID = source.SourceID
                       };
        }



    }


}
