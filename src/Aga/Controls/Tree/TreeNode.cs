/*
 * One node of a TreeList: wraps a model object (Tag), knows its children through the tree's
 * ITreeModel and whether it is expanded.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Aga.Controls.Tree
{
    /// <summary>
    /// A node of a <see cref="TreeList"/>; its children are read from the model on first use.
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        private readonly TreeList tree;
        private List<TreeNode> children;
        private bool isExpanded;

        /// <summary>
        /// Creates the node of <paramref name="tag"/> under <paramref name="parent"/> (null for the
        /// invisible root).
        /// </summary>
        internal TreeNode(TreeList tree, TreeNode parent, object tag, int index)
        {
            this.tree = tree;
            Parent = parent;
            Tag = tag;
            Index = index;
            Level = parent == null ? -1 : parent.Level + 1;
        }

        /// <summary>Raised when <see cref="IsExpanded"/> changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The model object shown by this node.</summary>
        public object Tag { get; }

        /// <summary>Position of this node among its parent's children.</summary>
        public int Index { get; }

        /// <summary>Parent node; null for the root.</summary>
        public TreeNode Parent { get; }

        /// <summary>Depth below the root; top-level nodes are 0.</summary>
        public int Level { get; }

        /// <summary>
        /// Child nodes, in model order.
        /// </summary>
        public ReadOnlyCollection<TreeNode> Nodes
        {
            get
            {
                if (children == null)
                {
                    children = new List<TreeNode>();
                    if (tree.Model != null && (Parent == null || tree.Model.HasChildren(Tag)))
                    {
                        foreach (object child in tree.Model.GetChildren(Tag))
                        {
                            children.Add(new TreeNode(tree, this, child, children.Count));
                        }
                    }
                }
                return children.AsReadOnly();
            }
        }

        /// <summary>Whether the node has children to expand.</summary>
        public bool IsExpandable
        {
            get { return tree.Model != null && tree.Model.HasChildren(Tag); }
        }

        /// <summary>
        /// Whether the children are shown; setting it goes through <see cref="TreeList.SetIsExpanded"/>.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set { tree.SetIsExpanded(this, value); }
        }

        /// <summary>True when every ancestor is expanded, so the node has a row.</summary>
        internal bool IsVisible
        {
            get { return Parent != null && (Parent.Parent == null || (Parent.isExpanded && Parent.IsVisible)); }
        }

        /// <summary>
        /// Stores the expansion state and tells bound rows.
        /// </summary>
        internal void SetExpandedFlag(bool value)
        {
            isExpanded = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
        }

        /// <summary>
        /// Descendants that have rows while this node is expanded, in display order.
        /// </summary>
        internal IEnumerable<TreeNode> VisibleDescendants()
        {
            foreach (TreeNode child in Nodes)
            {
                yield return child;
                if (child.isExpanded)
                {
                    foreach (TreeNode d in child.VisibleDescendants())
                    {
                        yield return d;
                    }
                }
            }
        }
    }
}
