/*
 * Media kinds a design can carry; Image to Url are 0 to 3, while None is pinned to 100.
 */
namespace TorroRen.Library
{
	public enum MediaType { Image, Video, Shockwave, Url, None = 100 }
}
