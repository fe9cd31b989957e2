/*
 * Passes nodes whose status flags include LicenseExpiring, whatever other flags are set.
 */
namespace TorroRen.CMS.Filters
{
	class LicenseExpiringFilter : IFilter
	{
		#region IFilter implementation
		public bool Filter (PointTreeNode node)
		{
			return node.Status.HasFlag (NodeStatus.Status.LicenseExpiring);
		}
		#endregion
	}
}
