/*
 * Declares a predicate that decides whether a tree node passes.
 */
namespace TorroRen.CMS.Filters
{
	public interface  IFilter
	{
		bool Filter(PointTreeNode node);
	}
}
