/*
 * Passes nodes whose status flags include LicenseExpired, whatever other flags are set.
 */
namespace TorroRen.CMS.Filters
{
	class LicenseExpiredFilter : IFilter
	{
		#region IFilter implementation
		public bool Filter (PointTreeNode node)
		{
			return node.Status.HasFlag (NodeStatus.Status.LicenseExpired);
		}
		#endregion
	}
}
