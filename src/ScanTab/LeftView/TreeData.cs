/*
 * One category of the scan tab's filter tree (Band, SSID, BSSID...), holding its child nodes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace WiFiScanner.ScanTab.LeftView
{
    /// <summary>
    /// A filter tree category: its title, the network field it filters on and its nodes.
    /// </summary>
    public class TreeData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when Values is replaced or RaiseValuesChangedEvent is called.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<Node> values = new ObservableCollection<Node>();

        /// <summary>
        /// Creates a category shown as title that filters on the given field, e.g. ("Band", "ChannelBand").
        /// </summary>
        public TreeData(string title, string field)
        {
            Title = title;
            Field = field;
        }

        /// <summary>
        /// Category title shown in the tree; TreeFilterViewModel matches categories by it.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Name of the filtered field; becomes TreeFilterCriteria.FilterName.
        /// </summary>
        public string Field { get; }

        /// <summary>
        /// The category's nodes.
        /// </summary>
        public ObservableCollection<Node> Values
        {
            get { return values; }
            set
            {
                values = value;
                RaiseValuesChangedEvent();
            }
        }

        /// <summary>
        /// Appends a node.
        /// </summary>
        public void AddNode(Node node)
        {
            values.Add(node);
        }

        /// <summary>
        /// Removes a node.
        /// </summary>
        public void RemoveNode(Node node)
        {
            values.Remove(node);
        }

        /// <summary>
        /// Tells the tree that Values changed.
        /// </summary>
        public void RaiseValuesChangedEvent()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Values"));
        }
    }
}
