/*
 * Keeps the information-element view in step with the access point selected elsewhere in the
 * window. Selection changes arrive from MainWindowViewModel's event and are handled on the UI
 * dispatcher, while scan results arrive through UpdateOnScanningDone. Both paths store the access
 * point in SelectedAP and call UpdateElements. UpdateElements builds a new IEElementModel of that
 * access point's elements sorted by numeric ID and hands it to the subscribers of
 * UpdateTreeListModelEvent. Clearing the selection sends an empty model.
 */
using log4net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace WiFiScanner.ScanTab.InformationElement
{
    class IEViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private WirelessAPInfo _selectedAP;

        private static readonly ILog logger = LogManager.GetLogger(typeof(IEViewModel));

        public WirelessAPInfo SelectedAP
        {
            get { return _selectedAP; }
            set
            {
                _selectedAP = value;
                NotifyPropertyChanged("SelectedAP");
            }
        }

        public IEElementModel ElementsModel { get; set; }
        /// <summary>
        /// Initialized with an empty handler so that Invoke has a target even before anything
        /// subscribes.
        /// </summary>
        public event UpdateTreeListModel UpdateTreeListModelEvent = new UpdateTreeListModel((a) => { });

        private ObservableCollection<IEElement> IEElements = new ObservableCollection<IEElement>();
        public IEViewModel()
        {
            // The singleton holds this handler, so the instance stays subscribed for as long as
            // the singleton lives.
            MainWindowViewModel.Instance.SelectedNetworkChangedEvent += Instance_SelectedNetworkChangedEvent;
        }

        private void Instance_SelectedNetworkChangedEvent(WirelessAPInfo network)
        {
            // Invoke runs the body synchronously on the UI thread and blocks the raising thread
            // until it finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (network == null)
                {
                    logger.Debug("IEElementsViewer: no more any selected network, resetting it...");
                    PerformCleanup();
                    return;
                }

                // Reselecting the same BSSID is ignored; fresh data for the current access point
                // comes only through UpdateOnScanningDone.
                if (SelectedAP != null && SelectedAP.BSSID.Equals(network.BSSID))
                {
                    return;
                }

                SelectedAP = network;

                UpdateElements();
            });
        }

        /// <summary>
        /// Requires an "UPDATED" key in results and refreshes only when that list holds an entry
        /// with the selected BSSID; unlike the selection handler, it runs on the caller's thread.
        /// </summary>
        public void UpdateOnScanningDone(Dictionary<string, List<WirelessAPInfo>> results)
        {
            if (SelectedAP == null)
            {
                return;
            }
            var updatedList = results["UPDATED"];
            var srch = updatedList.Find(i => i.BSSID == SelectedAP.BSSID);
            if (srch == null)
            {
                return;
            }

            SelectedAP = srch;
            UpdateElements();
        }

        private void UpdateElements()
        {
            List<IEElement> children = new System.Collections.Generic.List<IEElement>();
            if (SelectedAP != null)
            {
                foreach (var elem in SelectedAP.IElements)
                {
                    children.Add(elem);
                }
            }
            // Only top-level elements are sorted, by ID parsed as an integer: "221", "0" and "48"
            // become 0, 48, 221, where a string sort would put 221 before 48. Child elements keep
            // their order, and an ID that is not a number throws FormatException here.
            var sorted = children.OrderBy(o => System.Convert.ToInt32(o.ID)).ToList();

            // A new model object is built on each call, and ElementsModel raises no change
            // notification, so consumers depend on the event to see it.
            ElementsModel = new IEElementModel() { IEElements = new ObservableCollection<IEElement>(sorted) };
            UpdateTreeListModelEvent.Invoke(ElementsModel);
        }

        /// <summary>
        /// Clearing SelectedAP makes UpdateElements publish an empty model.
        /// </summary>
        public void PerformCleanup()
        {
            SelectedAP = null;
            UpdateElements();
        }

        private void LoadTestIEData()
        {
            var parent = new IEElement();
            parent.ID = "221";
            parent.Length = (220).ToString() ?? "";
            parent.IEName = "Vendor Specific";
            parent.IEDetails = "Wireless MultiMedia (MS)";
            IEElements.Add(parent);

            var child1 = new IEElement();
            child1.ID = "";
            child1.IEName = "C Vendor Specific";
            child1.IEDetails = "c221-1";
            parent.ChildElements.Add(child1);
            var child2 = new IEElement();
            child2.ID = "";
            child2.IEName = "C2 Vendor Specific";
            child2.IEDetails = "c221-2";
            parent.ChildElements.Add(child2);

            parent = new IEElement();
            parent.ID = "0";
            parent.Length = (7).ToString() ?? "";
            parent.IEName = "Service Set Identifer";
            parent.IEDetails = "Symntank";
            IEElements.Add(parent);

            child1 = new IEElement();
            child1.ID = "";
            child1.IEName = "C SSID";
            child1.IEDetails = "c0-1";
            parent.ChildElements.Add(child1);
            var lastChild = new IEElement();
            lastChild.ID = "";
            lastChild.IEName = "C3 SSID";
            lastChild.IEDetails = "c0-3";
            child1.ChildElements.Add(lastChild);
            var lastChild2 = new IEElement();
            lastChild2.ID = "";
            lastChild2.IEName = "C4 SSID";
            lastChild2.IEDetails = "c0-4";
            lastChild.ChildElements.Add(lastChild2);
        }

        public delegate void UpdateTreeListModel(IEElementModel models);
    }
}
