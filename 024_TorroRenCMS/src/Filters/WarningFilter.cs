/*
 * Accepts nodes whose Status flags include Warning, regardless of other flags.
 */
namespace TorroRen.CMS.Filters {
    using static NodeStatus.Status;

    class WarningFilter : IFilter {
		public bool Filter(PointTreeNode node) {
			return node.Status.HasFlag(Warning);
		}
	}
}
