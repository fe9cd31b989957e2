/*
 * Adds a TreeStore extension that moves an iterator back to its previous sibling at the same
 * level.
 */
using Gtk;

namespace TorroRen.CMS
{
    static class TreeStoreExtensions
    {
        public static bool IterPrevious(this TreeStore treeStore, ref TreeIter iter)
        {
            var result = false;
            var path = treeStore.GetPath(iter);
            // Prev fails on a first sibling, so iter is left unchanged and false returned.
            if (path != null && path.Prev())
            {
                TreeIter prevIter;
                // The break makes this loop run at most once.
                while (treeStore.GetIter(out prevIter, path))
                {
                    iter = prevIter;
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
