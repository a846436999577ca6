/*
 * Walks every item of a property grid depth-first, yielding each parent before its children. The
 * walk starts from the topmost ancestor of the selected item.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace AnimationControllerPlugin.Utils
{
    public static class MyPropertyGridExtensions
    {
        /// <summary>
        /// Recursively enumerates all <see cref="GridItem"/>s for the <see
        /// cref="PropertyGrid"/>.
        /// </summary>
        public static IEnumerable<GridItem> EnumerateAllItems(this PropertyGrid grid)
        {
            if (grid == null)
            {
                yield break;
            }

            // Find the top-most GridItem
            GridItem root = grid.SelectedGridItem;
            // Climbing to the top makes the walk cover every category, not just the branch that
            // holds the selection.
            while (root.Parent != null)
            {
                root = root.Parent;
            }

            // Recursively enumerate the items in the grid.
            foreach (GridItem gridItem in EnumerateAllItems(root))
            {
                yield return gridItem;
            }
        }

        /// <summary>
        /// Yields the item, then each child's whole subtree in turn; a null item yields nothing.
        /// The work is lazy and runs only as the caller enumerates.
        /// </summary>
        public static IEnumerable<GridItem> EnumerateAllItems(this GridItem item)
        {
            if (item == null)
            {
                yield break;
            }
            yield return item;
            foreach (GridItem childItem in item.GridItems)
            {
                foreach (GridItem gridItem in EnumerateAllItems(childItem))
                {
                    yield return gridItem;
                }
            }
        }
    }
}
