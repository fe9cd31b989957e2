/*
 * Accepts nodes whose Status flags include PlaylistExpiring, regardless of other flags.
 */
namespace TorroRen.CMS.Filters {
    using static NodeStatus.Status;

    class PlaylistExpiringFilter : IFilter {
		public bool Filter(PointTreeNode node) {
			return node.Status.HasFlag(PlaylistExpiring);
		}
	}
}
