/*
 * Carries a download's total item count and how many have finished.
 */
namespace TorroRen.Library
{
    public class DownloadInfo
    {
        public int TotalItems { get; set; }
        public int DownloadedItems { get; set; }
    }
}
