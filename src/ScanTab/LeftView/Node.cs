/*
 * One entry of the scan tab's filter tree: a display name, the value it stands for and how many
 * networks it counts.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace WiFiScanner.ScanTab.LeftView
{
    /// <summary>
    /// A child node of a filter tree category (TreeData).
    /// </summary>
    public class Node : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when the name or the count changes, so the tree redraws the node.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string nodeName;
        private int count;

        /// <summary>
        /// Text shown in the tree, e.g. "5 GHz".
        /// </summary>
        public string NodeName
        {
            get { return nodeName; }
            set
            {
                nodeName = value;
                NotifyPropertyChanged("NodeName");
            }
        }

        /// <summary>
        /// The plain value the node stands for, e.g. "5".
        /// </summary>
        public string NodeValue { get; set; }

        /// <summary>
        /// The filter token of the node, e.g. "5ghz", ">-46" or the first BSSID of a group.
        /// </summary>
        public object NodeObject { get; set; }

        /// <summary>
        /// Number of networks the node counts.
        /// </summary>
        public int Count
        {
            get { return count; }
            set
            {
                count = value;
                NotifyPropertyChanged("Count");
            }
        }

        /// <summary>
        /// The BSSIDs grouped under a BSSID node.
        /// </summary>
        public List<string> items { get; set; } = new List<string>();

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
