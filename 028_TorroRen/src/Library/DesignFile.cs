/*
 * Implements IDesignFile as a plain record of a design's file data.
 */
using TorroRen.Entities;
using System;

namespace TorroRen.Library
{
    class DesignFile : IDesignFile
    {
        public Guid DesignID { get; set; }
        public string URN { get; set; }
        public string Checksum { get; set; }
        public int Length { get; set; }
        public int LengthMb
        {
            // Integer division truncates: a Length of 1,572,864 gives 1.
            get { return Length / 1024 / 1024; }
        }
    }
}
