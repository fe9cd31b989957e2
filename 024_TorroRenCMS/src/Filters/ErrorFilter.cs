/*
 * Accepts nodes whose Status flags include Error, whatever else is set.
 */
namespace TorroRen.CMS.Filters {
    using static NodeStatus.Status;

    class ErrorFilter : IFilter {
		public bool Filter(PointTreeNode node) {
			return node.Status.HasFlag(Error);
		}
	}
}
