/*
 * Defines a window that only loads its XAML, and a view model with no members of its own.
 */
using System.Windows;
using MahApps.Metro.Controls;
using WiFiScanner.Classes.Base;

namespace WiFiScanner.UIComponents.License
{
    /// <summary>
    /// Interaction logic for ProductTypeWindow.xaml
    /// </summary>
    public partial class ProductTypeWindow : MetroWindow
    {
        public ProductTypeWindow()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// All of its behaviour comes from ViewModelBase.
    /// </summary>
    public class ProductTypeViewModel : ViewModelBase {

        public ProductTypeViewModel() {

        }
    }
}
