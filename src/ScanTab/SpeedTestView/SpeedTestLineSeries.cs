/*
 * Extends the LiveCharts WPF line series so that a chart point's index can be mapped back to a
 * speed-test result in the parent view model's SpeedTestResults list. ParentContext must be
 * assigned before any lookup can return a result.
 */
using LiveChartsCore;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.Drawing;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.Utils;
using WiFiScanner.UIComponents;
using Application = System.Windows.Application;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using System.Net.Http;
using log4net;
using LiveChartsCore.SkiaSharpView.WPF;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.VisualElements;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using LiveChartsCore.SkiaSharpView.Painting.Effects;

namespace WiFiScanner.ScanTab.SpeedTestView
{
    public class SpeedTestLineSeries : LiveCharts.Wpf.LineSeries
    {
        /// <summary>
        /// View model whose SpeedTestResults list is indexed by GetSpeedTestResultAtIndex; while it
        /// is null, every lookup returns null.
        /// </summary>
        public SpeedTestViewModel ParentContext { get; set; }

        public SpeedTestResultData GetSpeedTestResultAtIndex(int index)
        {
            if (ParentContext == null)
            {
                return null;
            }

            // Only the upper bound is checked: with three results, index 3 or higher returns null.
            if (ParentContext.SpeedTestResults.Count > index)
            {
                SpeedTestResultData item = ParentContext.SpeedTestResults[index];
                return item;
            }

            return null;
        }
    }
}
