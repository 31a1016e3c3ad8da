/*
 * Row container of a TreeList: a ListViewItem that knows the TreeNode it shows.
 */
using System.Windows.Controls;

namespace Aga.Controls.Tree
{
    /// <summary>
    /// One row of a <see cref="TreeList"/>.
    /// </summary>
    public class TreeListItem : ListViewItem
    {
        /// <summary>The node shown in this row.</summary>
        public TreeNode Node { get; internal set; }
    }
}
