/*
 * Shows information elements in a tree list and lets the user copy one element or all of them to
 * the clipboard as tab-indented text. It also expands or collapses the whole tree from a toggle
 * button. When the view model raises its update event, the control records which top-level nodes
 * were expanded and swaps in the new model. It then reapplies that expansion, matching top-level
 * nodes by element ID and lower nodes by position. A right-click stores the row under the pointer,
 * which the context-menu handler reads later.
 */
using Aga.Controls.Tree;
using log4net;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WiFiScanner.ScanTab.InformationElement
{
    /// <summary>
    /// Interaction logic for IEDataView.xaml
    /// </summary>
    public partial class IEDataView : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by the right-click handler and read by the single-element copy; a right-click away
        /// from any row leaves the previous value in place.
        /// </summary>
        private TreeListItem clickedTreeListItem;

        private IEViewModel ViewModel = new IEViewModel();

        /// <summary>
        /// Depth prefix shared across the recursive calls of GetStringRepresentationForIEElement;
        /// it must be empty before each top-level call or output starts indented.
        /// </summary>
        string indentation = "";

        /// <summary>
        /// Lets the default expansion of the second root happen only once, on the first update that
        /// finds nothing expanded.
        /// </summary>
        private bool ShouldExpandTaggedParams = true;

        public IEDataView()
        {
            InitializeComponent();
            ViewModel.UpdateTreeListModelEvent += ViewModel_UpdateTreeListModelEvent;
            DataContext = ViewModel;

            IEtree.MouseRightButtonUp += IEDataGrid_RightMouseUpEvent;
        }

        private void IEDataGrid_RightMouseUpEvent(object sender, MouseButtonEventArgs e)
        {
            DependencyObject parentObject = e.OriginalSource as DependencyObject;

            // Walks up the visual tree from the element actually hit, such as a text block inside
            // a cell, until it reaches the enclosing row.
            while (parentObject != null && !(parentObject is TreeListItem))
            {
                parentObject = VisualTreeHelper.GetParent(parentObject);
            }

            if (parentObject == null) return;

            if (parentObject is TreeListItem)
            {
                this.clickedTreeListItem = parentObject as TreeListItem;
                return;
            }
        }

        private void IEDataGrid_RowContextMenuClickEvent(object sender, RoutedEventArgs e)
        {
            MenuItem itemClicked = sender as MenuItem;

            string toastMessage = "";
            indentation = "";

            string clickTag = itemClicked.Tag?.ToString() ?? "";
            if (clickTag.Equals("0"))
            {
                //copy a single element
                if (clickedTreeListItem == null) return;

                // Each tree node's Tag holds the IEElement it displays.
                IEElement elmClicked = (clickedTreeListItem.Node.Tag as IEElement);

                toastMessage = "Element copied to clipboard";
                string stringrepresentation = GetStringRepresentationForIEElement(elmClicked);
                Clipboard.SetText(stringrepresentation);

            }else if (clickTag.Equals("1"))
            {
                //copy all the elemnts in the current tree
                IEElementModel elmodel = (IEtree.Model as IEElementModel);
                string copiedStr = "";
                foreach(IEElement elm in elmodel.IEElements)
                {
                    // Resets the shared depth so each root starts at column zero.
                    indentation = "";
                    copiedStr+= GetStringRepresentationForIEElement(elm);
                    copiedStr += "\n";
                }
                Clipboard.SetText(copiedStr);
                toastMessage = "All elements copied to clipboard";
            }
            MainWindowViewModel.Instance.ShowFlyout(toastMessage, 2, 3);

        }



        private void ViewModel_UpdateTreeListModelEvent(IEElementModel models)
        {
            TreeNode selected = IEtree.SelectedNode;

            // Nodes are recreated when the model is replaced, so the expanded top-level nodes are
            // remembered by element ID first; for a repeated ID only the first node is kept.
            Dictionary<string, TreeNode> expandedNodes = new Dictionary<string, TreeNode>();
            Dictionary<string, int> expandCount = new Dictionary<string, int>();
            foreach (TreeNode node in IEtree.Nodes)
            {
                if (node.IsExpanded && node.Tag!=null)
                {
                    IEElement elm = node.Tag as IEElement;
                    string id = elm.ID;
                    if (!expandedNodes.ContainsKey(elm.ID))
                    {
                        expandedNodes[id] = node;
                        expandCount[id] = 1;
                    }
                    else
                    {
                        expandCount[id]++;
                    }
                }
            }

            IEtree.Model = this.ViewModel.ElementsModel;
            foreach (KeyValuePair<string, TreeNode> kvp in expandedNodes)
            {
                string id = kvp.Key;
                TreeNode oldTree = kvp.Value;

                // Finds the rebuilt top-level node with the same ID; only the first match is
                // expanded.
                IEnumerable<TreeNode> tns = IEtree.Nodes.Where((item, idx) => { return id == (item.Tag as IEElement).ID; });
                TreeNode myNode = null;

                if(tns.Count() > 0)
                {

                    myNode = tns.First();
                    IEtree.SetIsExpanded(myNode, true);

                    // Carries the expansion of deeper levels over from the old node to its
                    // replacement.
                    expandTreeNodeWithSubnodes(oldTree, myNode);
                }
            }


            //This is a quick fix to expand only the first tag
            if (ShouldExpandTaggedParams && expandedNodes.Count == 0 && IEtree.Nodes.Count > 1)
            {
                ShouldExpandTaggedParams = false;
                IEtree.SetIsExpanded(IEtree.Nodes[1], true);
            }
        }

        /// <summary>
        /// Expands a node with all its subnodes
        /// </summary>
        /// <param name="soureNode"></param>
        /// <param name="targetNode"></param>
        private void expandTreeNodeWithSubnodes(TreeNode soureNode, TreeNode targetNode)
        {
            // Stops when either side has no children, so a branch that lost its children is
            // skipped.
            if (soureNode.Nodes.Count == 0 || targetNode.Nodes.Count == 0)
            {
                return;
            }

            var v = soureNode.Nodes.Where((item, idx) => { return item.IsExpanded; });
            foreach (TreeNode cn in v)
            {
                //we have an expanded node!!, we need to find its equivalent node in the target node!
                var me = targetNode.Nodes.Where((im, index) => { return im.Index == cn.Index; });
                foreach (TreeNode fn in me)
                {
                    IEtree.SetIsExpanded(fn, true);

                    //expand the subnodes
                    expandTreeNodeWithSubnodes(cn, fn);
                }
            }

        }

        /// <summary>
        /// Overload that sets every descendant to the given state, depth first; the inner filter
        /// picks the child with cn's own index, so each child is handled once.
        /// </summary>
        private void expandTreeNodeWithSubnodes(TreeNode targetNode, bool shouldExpand)
        {
            if (targetNode.Nodes.Count == 0)
            {
                return;
            }

            ReadOnlyCollection<TreeNode> roc = targetNode.Nodes;
            foreach (TreeNode cn in roc)
            {
                var me = targetNode.Nodes.Where((im, index) => { return im.Index == cn.Index; });
                foreach (TreeNode fn in me)
                {
                    IEtree.SetIsExpanded(fn, shouldExpand);

                    //expand the subnodes
                    expandTreeNodeWithSubnodes(cn, shouldExpand);
                }
            }
            return;
        }

        /// <summary>
        /// Produces the element's text, then each child on a new line prefixed by one tab per
        /// level; root &gt; child &gt; grandchild gives "root\n\tchild\n\t\tgrandchild".
        /// </summary>
        private string GetStringRepresentationForIEElement(IEElement elm)
        {
            string ret = elm.ToString();
            if (elm.ChildElements.Count == 0)
            {
                return ret;
            }
            else
            {
                indentation = indentation + "\t";
                foreach (IEElement ie in elm.ChildElements)
                {
                    ret += "\n";
                    ret += indentation;
                    ret += GetStringRepresentationForIEElement(ie);
                }

                // Removes this level's tab on the way out, so the following siblings line up with
                // the shallower level.
                indentation = indentation.Remove(indentation.Length - 1, 1);
                return ret;
            }

        }

        private void ExpandAllButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            bool collapseAll = false;
            string tag = btn.Tag as string;
            // Tag "0" means the next click expands; the tag flips to "1" and collapseAll is set,
            // which in this method selects expanding.
            if (tag.Equals("0"))
            {
                btn.Tag = "1";
                this.ExpandAllButtonTB.Text = "Collpase All";
                collapseAll = true;
            }
            else { 
                btn.Tag = "0";
                this.ExpandAllButtonTB.Text = "Expand All";
                collapseAll = false;
            }

            foreach(TreeNode tn in IEtree.Nodes)
            {
                if (collapseAll)
                {
                    if (!tn.IsExpanded) IEtree.SetIsExpanded(tn, true);
                    // Expands the root before its descendants.
                    expandTreeNodeWithSubnodes(tn, true);
                }
                else
                {
                    // Collapses descendants before the root itself.
                    expandTreeNodeWithSubnodes(tn, false);
                    IEtree.SetIsExpanded(tn, false);
                }
            }

            return;
        }
    }
}
