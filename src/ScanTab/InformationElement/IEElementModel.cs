/*
 * Adapts a collection of root IEElement objects to the tree control's ITreeModel: a null parent
 * stands for the invisible top and yields the roots, and any other parent yields its
 * ChildElements.
 */
using Aga.Controls.Tree;
using System.Collections;
using System.Collections.ObjectModel;

namespace WiFiScanner.ScanTab.InformationElement
{
    public class IEElementModel : ITreeModel
    {
        public ObservableCollection<IEElement> IEElements
        {
            get; set;
        }

        public IEnumerable GetChildren(object parent)
        {
            if(parent == null)
            {
                return IEElements;
            }
            return (parent as IEElement).ChildElements;
        }

        public bool HasChildren(object parent)
        {
            if (parent == null)
            {
                // With no roots the top level reports no children, so the tree shows nothing.
                return IEElements.Count > 0;
            }
            return (parent as IEElement).ChildElements.Count > 0;
        }
    }
}
