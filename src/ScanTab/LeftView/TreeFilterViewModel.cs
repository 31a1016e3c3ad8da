/*
 * Maintains the scan tab's left-hand filter tree: a fixed set of categories whose child nodes are
 * counted groups of the detected access points. UpdateFilterTree takes a scan delta keyed "ADDED"
 * and "REMOVED". It adds or increments nodes for new access points and decrements or drops nodes
 * for departed ones. It then refills the fixed Signal, Alerts and Filters entries whenever they
 * are empty, re-sorts the categories and raises change notifications. PerformCleanup empties every
 * category, so the next update rebuilds the presets and custom filters from scratch. Categories
 * are matched by their Title string throughout, so the titles in the field initializers and in
 * every comparison must stay identical.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using WiFiScanner.Classes.models;

namespace WiFiScanner.ScanTab.LeftView
{
    class TreeFilterViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing field of FilterData; writing it directly skips the change notification that the
        /// property raises.
        /// </summary>
        public ObservableCollection<TreeData> filterData { get; set; }
        /// <summary>
        /// Guards the copying of the shared custom filter list into the Filters category.
        /// </summary>
        readonly object syncLock = new object();
        private static readonly ILog logger = LogManager.GetLogger(typeof(TreeFilterViewModel));

        /// <summary>
        /// Each category is kept in a field as well as in FilterData, so the presets and
        /// custom-filter code can reach Signal, Alerts and Filters directly; the first argument is
        /// the Title that every branch below compares against.
        /// </summary>
        TreeData ssidData = new TreeData("SSID", "SSID");
        TreeData bssidData = new TreeData("BSSID", "BSSID");
        TreeData bandData = new TreeData("Band", "ChannelBand");
        TreeData vendorData = new TreeData("Vendor", "VendorOUI");
        TreeData channelWidthData = new TreeData("Channel Width", "ChannelWidth");
        TreeData securityData = new TreeData("Security", "Security");
        TreeData signalData = new TreeData("Signal", "RSSI");
        TreeData alertsData = new TreeData("Alerts", "Alerts");
        TreeData customFiltersData = new TreeData("Filters", "Filters");

        public TreeFilterViewModel()
        {
            // The collection order sets the on-screen category order, so Band is listed first
            // although its field is declared third.
            FilterData = new ObservableCollection<TreeData>
            {
                bandData,
                ssidData,
                bssidData,
                vendorData,
                channelWidthData,
                securityData,
                signalData,
                alertsData, customFiltersData
            };

        }

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Empties the child nodes of every category, including the fixed presets and custom
        /// filters; the empty checks near the end of UpdateFilterTree refill those on the next
        /// call.
        /// </summary>
        public void PerformCleanup()
        {
            foreach (var fd in FilterData)
            {
                fd.Values.Clear();
            }
        }
        public ObservableCollection<TreeData> FilterData
        {
            get
            {
                return filterData;
            }
            set
            {
                // Assigning the same collection again raises no notification.
                if (filterData == value)
                {
                    return;
                }
                filterData = value;
                NotifyPropertyChanged("FilterData");
            }
        }
        /// <summary>
        /// Rebuilds the Filters category from MainWindowViewModel's current custom filter list;
        /// without the Clear, repopulating would append a duplicate of every existing filter.
        /// </summary>
        public void ClearCustomFilterData()
        {
            customFiltersData.Values.Clear();
            PopulateCustomFilterData();
        }
        private void PopulateCustomFilterData()
        {
            lock (syncLock)
            {
                var filters = MainWindowViewModel.Instance.AllCustomTreeFilters;
                foreach (var filter in filters)
                {
                    // Custom nodes carry the filter text as both NodeValue and NodeObject and are
                    // given no Count.
                    customFiltersData.AddNode(new Node
                    {
                        NodeName = filter.FilterName, NodeValue = filter.FilterText, NodeObject = (filter.FilterText)
                    });
                }
            }
        }
        /// <summary>
        /// Applies one scan delta to the tree. Every added access point is offered to every
        /// category, which gives it a display name, a match value and, for Band and Channel Width,
        /// a lowercase token in NodeObject; categories with no branch here, such as Alerts and
        /// Filters, leave the name null and are skipped.
        /// </summary>
        public void UpdateFilterTree(Dictionary<string, List<WirelessAPInfo>> aps)
        {
            try
            {
                // Both keys must exist, or the indexer throws and the catch below logs it and
                // skips the whole update; a null list under either key only skips that half.
                // isListChanged becomes true whenever a list is non-null, even an empty one, so
                // sorting still runs.
                var addedNetworkList = aps["ADDED"];
                var removedNetworkList = aps["REMOVED"];

                var treeData = FilterData.ToList();
                bool isListChanged = false;

                if (addedNetworkList != null)
                {
                    isListChanged = true;

                    foreach (var api in addedNetworkList)
                    {
                        foreach (var td in treeData)
                        {
                            string nodeName = null;
                            string nodeValue = null;
                            string nodeValue2 = null;

                            if (td.Title.Equals("Signal"))
                            {
                                // hide this option from filter tree
                                continue;
                            }
                            else if (td.Title.Equals("SSID"))
                            {
                                nodeName = api.SSID;
                                nodeValue = api.SSID;
                            }
                            else if (td.Title.Equals("BSSID"))
                            {
                                // The BSSID node shows the vendor-prefixed form when one is
                                // available, but it always keys on the bare BSSID in NodeValue and
                                // NodeObject.
                                if (!string.IsNullOrEmpty(api.VendorAndBSSID))
                                {
                                    nodeName = api.VendorAndBSSID;
                                }
                                else
                                {
                                    nodeName = api.BSSID;
                                }
                                nodeValue = api.BSSID;
                            }
                            else if (td.Title.Equals("Vendor"))
                            {
                                nodeName = api.VendorOUI;
                                nodeValue = api.VendorOUI;
                            }
                            else if (td.Title.Equals("Band"))
                            {
                                // Example: a ChannelBand of 5 gives the name "5 GHz", the value
                                // "5" and the token "5ghz", the same lowercase form that the
                                // Alerts expressions below use.
                                nodeName = api.ChannelBand + " GHz";
                                nodeValue = api.ChannelBand + "";
                                nodeValue2 = api.ChannelBand + "ghz";
                            }
                            else if (td.Title.Equals("Channel Width"))
                            {
                                // Channel Width follows the same pattern, e.g. 40 gives "40 MHz",
                                // "40" and "40mhz"; sortTreeItems converts its numeric NodeValue
                                // to an int.
                                nodeName = api.ChannelWidth + " MHz";
                                nodeValue = api.ChannelWidth + "";
                                nodeValue2 = api.ChannelWidth + "mhz";
                            }
                            else if (td.Title.Equals("Security"))
                            {
                                nodeName = api.Security + "";
                                nodeValue = api.Security + "";
                            }

                            // A null or empty name, such as a missing SSID or vendor, creates no
                            // node for that category.
                            if (!string.IsNullOrEmpty(nodeName))
                            {
                                // Searches a snapshot copy; the live collection is changed only
                                // after the match is found.
                                var cloneNodeList = td.Values.ToList();
                                if (td.Title.Equals("BSSID"))
                                {
                                    // BSSIDs are grouped rather than matched by name: a node
                                    // matches when WFSUtils judges its first BSSID, kept in
                                    // NodeObject, to belong to the same access point as the new
                                    // one.
                                    var apNum = api.getBssidNubmer();
                                    var existingNode = cloneNodeList.Find(fv =>
                                    {
                                        if (fv.NodeObject == null) return false;
                                        long tempAPNum = WFSUtils.getBssidNubmer((string)fv.NodeObject);
                                        return WFSUtils.doesBSSIDBelongsToSameAP(apNum, tempAPNum);
                                    });
                                    // On a match the count grows, the new BSSID joins items and
                                    // the label's last character becomes "#", e.g.
                                    // "AA:BB:CC:DD:EE:F1" turns into "AA:BB:CC:DD:EE:F#";
                                    // NodeValue and NodeObject keep the first BSSID. A matched
                                    // node with a zero Count falls through to a fresh node.
                                    if (existingNode != null && existingNode.Count > 0)
                                    {
                                        existingNode.Count = existingNode.Count + 1;
                                        var updatedName = nodeName.Remove(nodeName.Length - 1, 1) + "#";// "SSID#"
                                        existingNode.NodeName = updatedName;
                                        existingNode.items.Add(nodeValue);
                                    }
                                    else
                                    {
                                        // A new group starts with Count 1 and its own BSSID as the
                                        // only entry in items, and the removal path counts both
                                        // down later.
                                        var newNode = new Node { NodeName = nodeName, Count = 1, NodeValue = nodeValue, NodeObject = nodeValue };
                                        newNode.items.Add(nodeValue);
                                        td.AddNode(newNode);
                                    }
                                }
                                else
                                {
                                    // Other categories merge by display name, ignoring case, so
                                    // the SSIDs "Home" and "HOME" share one node and one count.
                                    var existingNode = cloneNodeList.Find(fv => fv.NodeName.Equals(nodeName, StringComparison.OrdinalIgnoreCase));
                                    if (existingNode != null)
                                    {
                                        existingNode.Count = existingNode.Count + 1;

                                        // Keep the SSID position in the filter tree when its count changes
                                        if (td.Title.Equals("SSID"))
                                        {
                                            var pos = td.Values.IndexOf(existingNode);
                                            td.Values.Remove(existingNode);
                                            td.Values.Insert(pos, existingNode);
                                        }
                                    }
                                    else
                                    {
                                        // NodeObject holds the lowercase token for Band and
                                        // Channel Width and is null for the other categories.
                                        td.AddNode(new Node { NodeName = nodeName, Count = 1, NodeValue = nodeValue, NodeObject = nodeValue2 });
                                    }
                                }
                            }
                        }
                    }
                }

                // Removal must find the same node that the add path made, so toCompare1 rebuilds
                // its display name: Band re-adds the " GHz" suffix, Channel Width " MHz", while SSID, Vendor and
                // Security names are the raw values.
                if (removedNetworkList != null)
                {
                    isListChanged = true;

                    foreach (var api in removedNetworkList)
                    {
                        foreach (var td in treeData)
                        {
                            string toCompare1 = null;

                            if (td.Title.Equals("Signal"))
                            {
                                // hide this option from filter tree
                                continue;
                            }
                            else if (td.Title.Equals("SSID"))
                            {
                                toCompare1 = api.SSID;
                            }
                            else if (td.Title.Equals("BSSID"))
                            {
                                // For BSSID only the bare address is used, so that it can be
                                // dropped from the group's items.
                                toCompare1 = api.BSSID;
                            }
                            else if (td.Title.Equals("Vendor"))
                            {
                                toCompare1 = api.VendorOUI;
                            }
                            else if (td.Title.Equals("Band"))
                            {
                                toCompare1 = api.ChannelBand + " GHz";
                            }
                            else if (td.Title.Equals("Channel Width"))
                            {
                                toCompare1 = api.ChannelWidth + " MHz";
                            }
                            else if (td.Title.Equals("Security"))
                            {
                                toCompare1 = api.Security;
                            }
                            var cloneNodeList = td.Values.ToList();

                            if (td.Title.Equals("BSSID"))
                            {
                                // Groups are found here by numeric range rather than by the
                                // same-access-point helper. The number is rounded down to a
                                // multiple of 16, e.g. 53 gives a remainder of 5 and a range of 48
                                // up to but not including 64, and the first node whose first BSSID falls
                                // inside that range is taken.
                                var apNum = api.getBssidNubmer();
                                var remainder = apNum % 16;
                                long startRange = apNum - remainder;
                                var endRange = startRange + 16;
                                var existingNode = cloneNodeList.Find(fv =>
                                {
                                    if (fv.NodeObject == null) return false;
                                    long tempAPNum = WFSUtils.getBssidNubmer((string)fv.NodeObject);
                                    if (tempAPNum >= startRange && tempAPNum < endRange)
                                    {
                                        return true;
                                    }
                                    return false;
                                });

                                // Count and items shrink together. The node is removed once either
                                // one reaches zero, and when one BSSID is left its label reverts
                                // to NodeValue, which is the first BSSID without the vendor prefix
                                // or the "#".
                                if (existingNode != null && existingNode.Count > 0)
                                {
                                    existingNode.Count = existingNode.Count - 1;
                                    existingNode.items.Remove(toCompare1);
                                    if (existingNode.items.Count == 0 || existingNode.Count <= 0)
                                    {
                                        td.RemoveNode(existingNode);
                                    }
                                    else if (existingNode.items.Count == 1)
                                    {
                                        existingNode.NodeName = existingNode.NodeValue;
                                    }
                                }
                                else if (existingNode != null)
                                {
                                    existingNode.Count = existingNode.Count - 1;
                                    if (existingNode.Count <= 0)
                                    {
                                        td.RemoveNode(existingNode);
                                    }
                                }
                            }
                            else
                            {
                                // Matching ignores case, as in the add path, and the node
                                // disappears when its count reaches zero.
                                var existingNode = cloneNodeList.Find(fv => fv.NodeName.Equals(toCompare1, StringComparison.OrdinalIgnoreCase));
                                if (existingNode != null)
                                {
                                    existingNode.Count = existingNode.Count - 1;
                                    if (existingNode.Count <= 0)
                                    {
                                        td.RemoveNode(existingNode);
                                    }
                                }
                            }
                        }
                    }
                }

                // Fixed presets are added only when the category is empty, that is, on the first
                // update and after PerformCleanup. Each node's NodeObject holds a value one lower
                // than the displayed one, prefixed with ">", e.g. "-45" is shown and ">-46" is
                // stored.
                if (signalData.Values.Count == 0)
                {
                    signalData.AddNode(new Node { NodeName = "Very High, -45", NodeValue = "-45", NodeObject = ">-46" });
                    signalData.AddNode(new Node { NodeName = "High, -55", NodeValue = "-55", NodeObject = ">-56" });
                    signalData.AddNode(new Node { NodeName = "Medium, -75", NodeValue = "-75", NodeObject = ">-76" });
                    signalData.AddNode(new Node { NodeName = "Low, -85", NodeValue = "-85", NodeObject = ">-86" });
                    signalData.AddNode(new Node { NodeName = "Very Low, -96", NodeValue = "-96", NodeObject = ">-97" });
                }

                if (alertsData.Values.Count == 0)
                {
                    // Alert nodes store the same expression as both NodeValue and NodeObject,
                    // written with the "ghz" and "mhz" tokens used by the Band and Channel Width
                    // nodes; sortTreeItems leaves them in this order.
                    alertsData.AddNode(new Node { NodeName = "2.4GHz Overlapping Channels", NodeValue = "!1&!6&!11&2.4ghz", NodeObject = "!1&!6&!11&2.4ghz" });
                    alertsData.AddNode(new Node { NodeName = "2.4GHz Wide Channels", NodeValue = "40mhz&2.4ghz", NodeObject = "40mhz&2.4ghz" });
                    alertsData.AddNode(new Node { NodeName = "5GHz Wide Channels", NodeValue = "160mhz,80mhz,40mhz&5ghz", NodeObject = "160mhz,80mhz,40mhz&5ghz" });
                    alertsData.AddNode(new Node { NodeName = "5GHz Very Wide Channels", NodeValue = "160mhz,80mhz&5ghz", NodeObject = "160mhz,80mhz&5ghz" });
                    alertsData.AddNode(new Node { NodeName = "Hidden SSIDs", NodeValue = "[hidden]", NodeObject = "[hidden]" });
                }

                // Custom filters are likewise loaded only when the category is empty, so later
                // edits reach the tree only through ClearCustomFilterData.
                if (customFiltersData.Values.Count == 0)
                {
                    PopulateCustomFilterData();
                }

                if (isListChanged)
                {
                    sortTreeItems();
                }

                // These names are raised on this view model itself, whatever changed; if an
                // exception occurs earlier, the catch logs it and the tree stays partially
                // updated.
                NotifyPropertyChanged("FilterData");
                NotifyPropertyChanged("FilterData.Values");
                NotifyPropertyChanged("FilterData.Values.Count");

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Replaces each category's Values with a newly sorted collection and then raises that
        /// category's values-changed event. Signal and Alerts keep their preset order, and Filters,
        /// which has no branch, keeps its insertion order.
        /// </summary>
        void sortTreeItems()
        {
            var treeData = FilterData.ToList();

            foreach (var td in treeData)
            {
                var cloneNodeList = td.Values.ToList();
                if (cloneNodeList.Count > 0)
                {
                    if (td.Title.Equals("Signal"))
                    {
                        // nothing
                    }
                    else if (td.Title.Equals("Alerts"))
                    {
                        // nothing
                    }
                    else if (td.Title.Equals("SSID"))
                    {
                        // SSIDs sort ignoring case, while BSSID, Vendor and Security below use the
                        // default string comparer.
                        var ascSortedList = cloneNodeList.OrderBy(n => n.NodeName, StringComparer.OrdinalIgnoreCase).ToList();

                        td.Values = new ObservableCollection<Node>(ascSortedList);
                        td.RaiseValuesChangedEvent();
                    }
                    else if (td.Title.Equals("BSSID") || td.Title.Equals("Vendor") || td.Title.Equals("Security"))
                    {
                        var ascSortedList = cloneNodeList.OrderBy(n => n.NodeName).ToList();

                        td.Values = new ObservableCollection<Node>(ascSortedList);
                        td.RaiseValuesChangedEvent();
                    }
                    else if (td.Title.Equals("Band"))
                    {
                        try
                        {
                            // Band sorts by its numeric text compared as a string, e.g. "2.4"
                            // before "5".
                            var ascSortedList = cloneNodeList.OrderBy(n => n.NodeValue).ToList();

                            td.Values = new ObservableCollection<Node>(ascSortedList);
                            td.RaiseValuesChangedEvent();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);
                        }
                    }
                    else if (td.Title.Equals("Channel Width"))
                    {
                        try
                        {
                            // Widths sort as integers, so "20", "40", "80" and "160" keep numeric
                            // order, where a string sort would put "160" first; a non-numeric
                            // value throws, is logged and leaves this category unsorted.
                            var ascSortedList = cloneNodeList.OrderBy(n => Convert.ToInt32(n.NodeValue)).ToList();

                            td.Values = new ObservableCollection<Node>(ascSortedList);
                            td.RaiseValuesChangedEvent();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);
                        }
                    }
                }
            }
        }
    }
}
