/*
 * Accepts nodes whose Status flags include PlaylistExpired, regardless of other flags.
 */
namespace TorroRen.CMS.Filters {
    using static NodeStatus.Status;

    class PlaylistExpiredFilter : IFilter {
		public bool Filter(PointTreeNode node) {
			return node.Status.HasFlag(PlaylistExpired);
		}
	}
}
