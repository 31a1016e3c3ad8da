/*
 * Hosts the signal ranking graph, feeds slider changes to its view model after a pause, and
 * exports the rendered graph as a PNG file or a clipboard image. Each slider's ValueChanged
 * handler records which slider moved and restarts a 200 ms one-shot timer. When that timer fires,
 * the view model is called on the UI thread, so a drag produces one update once movement stops.
 * Both export methods render RootGrid at its current size. A zero-sized grid means nothing is
 * shown, and the user is asked to select a project.
 */
using LiveCharts;
using LiveCharts.Wpf;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Geo;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Drawing;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.WPF;
using SkiaSharp;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using System.IO;
using System.Net.NetworkInformation;

namespace WiFiScanner.ScanTab.Graphs
{
    /// <summary>
    /// Interaction logic for SignalRankGraph.xaml
    /// </summary>
    public partial class SignalRankGraph : UserControl
    {
        /// <summary>
        /// Created in the constructor; the debounced slider callback forwards to it.
        /// </summary>
        private SignalRankViewModel ViewModel = null;

        public SignalRankGraph()
        {
            InitializeComponent();

            ViewModel = new SignalRankViewModel();
            // Setting DataContext after InitializeComponent lets the XAML bindings resolve against
            // this view model.
            this.DataContext = ViewModel;
        }

        private void Slider_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Slider_MouseUp(object sender, MouseButtonEventArgs e)
        {
           
        }

        /// <summary>
        /// Stays null until the first slider change, then is replaced by a new timer on every
        /// change.
        /// </summary>
        private System.Timers.Timer SenderSliderValueTimer = null;

        void SetupValueSendTimer()
        {
            // Stopping the pending timer cancels its Elapsed, so only the latest change within the
            // window reaches the view model.
            if (SenderSliderValueTimer != null)
            {
                SenderSliderValueTimer.Stop();
            }

            // With AutoReset off the timer fires once. For example, moves at 0, 100 and 250 ms
            // produce one notification at about 450 ms.
            SenderSliderValueTimer = new System.Timers.Timer(200);
            SenderSliderValueTimer.AutoReset = false;
            SenderSliderValueTimer.Elapsed += SenderSliderValueTimer_Elapsed;
            SenderSliderValueTimer.Start();
        }
        /// <summary>
        /// Only the last slider name is kept, so if two sliders change within 200 ms, only the
        /// second one is reported.
        /// </summary>
        private string changedSliderName;

        private void AdjacentChannelSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            changedSliderName = "AdjacentChannel";
            SetupValueSendTimer();
        }

        private void CoChannelSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            changedSliderName = "CoChannelInterference";
            SetupValueSendTimer();
        }

        private void SignalSummarySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            changedSliderName = "SignalSummary";
            SetupValueSendTimer();
        }

        private void SenderSliderValueTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a pool thread, so the call is marshalled to
            // the dispatcher and waits for it there.
            Application.Current.Dispatcher.Invoke((Action)delegate {
                logger.Debug("SenderSliderValueTimer_Elapsed: " + changedSliderName);
                ViewModel.SliderValueChanged(changedSliderName);
            });
        }

        /// <summary>
        /// Renders RootGrid to a PNG file at a path chosen through WFSUtils.
        /// </summary>
        public void SaveCanvasAsImage(object sender, RoutedEventArgs e)
        {
            // Save current canvas as image
            Rect bounds = new Rect(RootGrid.RenderSize);

            // Check that the canvas has a visible size
            
                if ((int)bounds.Right > 0 && (int)bounds.Bottom > 0)
                {
                    // Create bitmap from the canvas area and render any transforms that were applied to the canvas as well.
                    RenderTargetBitmap bitmap = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96d, 96d, PixelFormats.Default);
                    // At 96 DPI, pixels equal device-independent units, so an 800x400 grid gives
                    // an 800x400 image.
                    bitmap.Render(RootGrid);

                    // Create and save bitmap to png file format
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    // Open a Save Dialog so the user can specify the name of the .png file

                    var filePathToSave = WFSUtils.GetSaveFloorPlanAsImageFilePath("signal-summary-graph");
                    // A null or empty path skips saving and shows no message.
                    if (filePathToSave != null && filePathToSave.Length > 0)
                    {
                        logger.Debug("File Name and path to be saved : " + filePathToSave);

                        MemoryStream buffer = new MemoryStream();
                        // Encodes into memory first. ToArray still returns the bytes after Close,
                        // and the file is written in a single call.
                        encoder.Save(buffer);

                        buffer.Close();

                        File.WriteAllBytes(filePathToSave, buffer.ToArray());

                        MainWindowViewModel.Instance.ShowFlyout("Graph image saved.", 3, 3);

                        logger.Debug("Graph image saved.");
                    }
                }
                else
                {
                    MainWindowViewModel.Instance.ShowFlyout("Please select any project.", 0, 3);
                }
        }

        /// <summary>
        /// Renders RootGrid the same way, but places the bitmap itself on the clipboard rather than
        /// PNG-encoded bytes.
        /// </summary>
        public void SaveCanvasInClipbord(object sender, RoutedEventArgs e)
        {
            // Copy current canvas to the clipboard as image
            Rect bounds = new Rect(RootGrid.RenderSize);

            // Check that the canvas has a visible size

            if ((int)bounds.Right > 0 && (int)bounds.Bottom > 0)
            {
                // Create bitmap from the canvas area and render any transforms that were applied to the canvas as well.
                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96d, 96d, PixelFormats.Default);
                bitmap.Render(RootGrid);

                // Create png encoder with the bitmap frame
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));

                Clipboard.SetImage(bitmap);

                MainWindowViewModel.Instance.ShowFlyout("Graph image copied to clipboard.", 3, 3);
            }
            else
            {
                MainWindowViewModel.Instance.ShowFlyout("Please select any project.", 0, 3);
            }
        }

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SignalRankGraph));
    }
}
