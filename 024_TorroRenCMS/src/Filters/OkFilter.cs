/*
 * Accepts nodes whose Status flags include Ok, whatever else is set.
 */
namespace TorroRen.CMS.Filters { 
    using static NodeStatus.Status;

    class OkFilter : IFilter {
		public bool Filter(PointTreeNode node) {
			return node.Status.HasFlag(Ok);
		}
	}
}
