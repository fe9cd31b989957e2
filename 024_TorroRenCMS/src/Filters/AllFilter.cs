/*
 * Accepts every node; backs the unfiltered first row of FilterWidget.
 */
namespace TorroRen.CMS.Filters { 
    class AllFilter : IFilter {
		public bool Filter(PointTreeNode node) {
			return true;
		}
	}
}
