/*
 * Tree shown as a list: the rows of the ListView are the nodes of the ITreeModel whose ancestors
 * are all expanded, in depth-first order. Each row has an expander button and the node's model
 * object as text, indented by depth.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Aga.Controls.Tree
{
    /// <summary>
    /// ListView showing an <see cref="ITreeModel"/> as an expandable tree.
    /// </summary>
    public class TreeList : ListView
    {
        private const string RowTemplate =
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
            "<StackPanel Orientation='Horizontal'>" +
            "<ToggleButton Width='16' Height='16' Focusable='False' IsChecked='{Binding IsExpanded, Mode=TwoWay}'>" +
            "<ToggleButton.Style><Style TargetType='ToggleButton'>" +
            "<Setter Property='Content' Value='+'/>" +
            "<Style.Triggers>" +
            "<Trigger Property='IsChecked' Value='True'><Setter Property='Content' Value='-'/></Trigger>" +
            "<DataTrigger Binding='{Binding IsExpandable}' Value='False'><Setter Property='Visibility' Value='Hidden'/></DataTrigger>" +
            "</Style.Triggers></Style></ToggleButton.Style></ToggleButton>" +
            "<TextBlock Margin='4,0,0,0' Text='{Binding Tag}'/>" +
            "</StackPanel></DataTemplate>";

        private readonly ObservableCollection<TreeNode> rows = new ObservableCollection<TreeNode>();
        private ITreeModel model;
        private TreeNode root;

        /// <summary>
        /// Creates an empty tree list.
        /// </summary>
        public TreeList()
        {
            ItemTemplate = (DataTemplate)XamlReader.Parse(RowTemplate);
            ItemsSource = rows;
            root = new TreeNode(this, null, null, 0);
        }

        /// <summary>
        /// The tree shown; setting it rebuilds every node, all collapsed.
        /// </summary>
        public ITreeModel Model
        {
            get { return model; }
            set
            {
                model = value;
                root = new TreeNode(this, null, null, 0);
                rows.Clear();
                foreach (TreeNode node in root.Nodes)
                {
                    rows.Add(node);
                }
            }
        }

        /// <summary>Top-level nodes.</summary>
        public ReadOnlyCollection<TreeNode> Nodes
        {
            get { return root.Nodes; }
        }

        /// <summary>Node of the selected row, or null.</summary>
        public TreeNode SelectedNode
        {
            get { return SelectedItem as TreeNode; }
        }

        /// <summary>
        /// Expands or collapses <paramref name="node"/>, adding or removing the rows of its visible
        /// descendants when the node itself has a row.
        /// </summary>
        public void SetIsExpanded(TreeNode node, bool value)
        {
            if (node.IsExpanded == value || (value && !node.IsExpandable))
            {
                return;
            }
            int index = node.IsVisible ? rows.IndexOf(node) : -1;
            if (value)
            {
                node.SetExpandedFlag(true);
                if (index >= 0)
                {
                    foreach (TreeNode d in node.VisibleDescendants())
                    {
                        rows.Insert(++index, d);
                    }
                }
            }
            else
            {
                if (index >= 0)
                {
                    int count = node.VisibleDescendants().Count();
                    for (int i = 0; i < count; i++)
                    {
                        rows.RemoveAt(index + 1);
                    }
                }
                node.SetExpandedFlag(false);
            }
        }

        /// <summary>Rows are <see cref="TreeListItem"/>s.</summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListItem();
        }

        /// <summary>A row container is its own container.</summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListItem;
        }

        /// <summary>
        /// Links the row to its node and indents it by the node's depth.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TreeListItem row = (TreeListItem)element;
            row.Node = item as TreeNode;
            if (row.Node != null)
            {
                row.Padding = new Thickness(16 * row.Node.Level, 0, 0, 0);
            }
        }
    }
}
