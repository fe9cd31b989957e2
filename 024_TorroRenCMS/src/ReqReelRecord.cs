/*
 * Reel record that also tracks a request: any status other than NOT_HANDLED counts as handled, and
 * RequestID is assigned separately.
 */
using System;
using DbLayer.DTO;

namespace TorroRen.CMS
{
   internal class ReqReelRecord : ReelRecord
   {
      public ReqReelRecord(ReelRecordData reelRecordData, int status): base(reelRecordData)
      {
         ReqHandled = status != (int) RequestStatus.NOT_HANDLED;
      }

      public bool ReqHandled { get; set; }

      public Guid RequestID { get; set; }
   } 
}
