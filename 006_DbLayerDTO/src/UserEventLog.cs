/*
 * Plain record of one user event: account and client names, numeric source, message and UTC
 * creation time.
 */
using System;

namespace DbLayer.DTO
{
    public class UserEventLog
    {
        public long Id { get; set; }

		public Guid UserAccountId { get; set; }

        public string UserAccountLogin { get; set; }

        public string ClientName { get; set; }

		public int EventSourceId { get; set; }

        public string Message { get; set; }

        public DateTime CreatedTimeUtc { get; set; }
   }
}
