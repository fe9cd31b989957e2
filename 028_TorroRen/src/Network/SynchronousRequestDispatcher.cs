/*
 * Dispatches request batches synchronously through the injected request processor, and before each
 * batch is sent it stamps every BaseTorroRenRequest with the current player ID and with the
 * client's local clock and time zone. One-way requests are refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agatha.Common;
using TorroRen.Common;
using TorroRen.ServiceStack;
using Hyena;

namespace TorroRen.Network
{
    class SynchronousRequestDispatcher : RequestDispatcher
    {
        public SynchronousRequestDispatcher(IRequestProcessor requestProcessor)
            : base(requestProcessor)
        {
        }

        protected override void BeforeSendingRequests(IEnumerable<Request> requestsToProcess)
        {
            base.BeforeSendingRequests(requestsToProcess);

            // Only requests deriving from BaseTorroRenRequest are stamped. Other request types
            // pass through unchanged, after the base hook has run.
            foreach (BaseTorroRenRequest request in requestsToProcess.OfType<BaseTorroRenRequest>())
            {
                request.PlayerID = ServiceManager.PlayerService.PlayerID;
                // The offset is in whole minutes from UTC at the current moment, daylight saving
                // included; e.g. a zone two hours ahead gives 120 and one five hours behind gives
                // -300.
                request.UtcOffset = (int)System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;
                request.PlayerLocal = DateTimeUtil.ToTimeT(DateTime.Now);
            }
        }

        public override void Send(params OneWayRequest[] oneWayRequests)
        {
            // This dispatcher cannot send one-way requests, so any call throws.
            throw new NotSupportedException();
        }
    }
}
