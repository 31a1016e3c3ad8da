/*
 * Shows the nearest speed-test servers in a grid and stores the clicked server's host in
 * application settings. The constructor fills the bound collection before making the window its
 * own data context.
 */
using System;
using System.Collections.ObjectModel;
using MahApps.Metro.Controls;
using NSpeedTest;
using NSpeedTest.Models;

namespace WiFiScanner.ScanTab.SpeedTestView {
	/// <summary>
	/// Interaction logic for SpeedTestServersWindow.xaml
	/// </summary>
	public partial class SpeedTestServersWindow : MetroWindow, System.ComponentModel.INotifyPropertyChanged {

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		void NotifyPropertyChanged(string propertyName) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public ObservableCollection<Server> SpeedTestServers {
			get; set;
		}

		public SpeedTestServersWindow() {
			InitializeComponent();

			SpeedTestServers = new ObservableCollection<Server>();
			var servers = SpeedTestNetManager.GetNearestServers();
			// A null result leaves the grid empty instead of failing.
			if (servers != null) {
				foreach (var server in servers) {
					SpeedTestServers.Add(server);
				}
			}
			// Assigned after the collection is set, because the property raises no change
			// notification, so an earlier binding would keep showing nothing.
			DataContext = this;
		}

		private void SpeedTestServersGrid_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			// A mouse-up while no row is selected changes nothing.
			if (SpeedTestServersDataGrid.SelectedItem != null) {
				var selectedServer = (Server)SpeedTestServersDataGrid.SelectedItem;
				System.Console.WriteLine("Server server is - " + selectedServer?.ToString());
				Properties.Settings.Default.PreviousHost = selectedServer.Host;
				// Saving writes the host to the stored settings, so it is still there after a
				// restart.
				Properties.Settings.Default.Save();
				SpeedTestViewModel.Instance.ShowSelectedServer();
			}
		}
	}
}
