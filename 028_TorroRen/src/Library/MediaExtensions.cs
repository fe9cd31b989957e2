/*
 * Groups upper-case file extensions by media kind.
 */
namespace TorroRen.Library
{
    public static class MediaExtensions
    {
        public static readonly string[] Image = { ".PNG", ".JPG", ".JPEG", ".BMP", ".GIF" };
        /// <summary>
        /// This list also includes audio extensions such as .MP3, .M4A and .WAV.
        /// </summary>
        public static readonly string[] Video = { ".MP4", ".M4V", ".WMV", ".AVI", "DIVX", ".FLV", ".MPG", ".MPEG", ".MP3", ".M4A", ".WAV" };
        public static readonly string[] Shockwave = { ".SWF" };
        public static readonly string[] Url = { ".URL" };
    }
}
