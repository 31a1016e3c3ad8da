/*
 * Draws five vertical color scales, one for each heatmap color range, and lets the user pick one
 * of them with radio buttons. When the window loads, each scale is built from 100 stacked strips
 * colored by HeatmapUtils.GetColorForNumber for RSSI 0 down to -99, with a text label every fifth
 * strip. The radio for the view model's current range is then checked. Checking a radio stores its
 * Tag as the new range number on the shared SurveyTabViewModel and passes that number to
 * HeatmapColorRangeSelectionChangedEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using HeatMapDemoApp.HeatMap;
using MahApps.Metro.Controls;

namespace WiFiScanner.SurveyTab.Windows
{
    /// <summary>
    /// Interaction logic for ColorRangeSelectorWindow.xaml
    /// </summary>
    public partial class ColorRangeSelectorWindow : MetroWindow
    {
        public ColorRangeSelectorWindow()
        {
            InitializeComponent();
        }
        public delegate void HeatmapColorRangeSelectionChanged(int newRangeIndex);
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check when nobody has
        /// subscribed.
        /// </summary>
        public event HeatmapColorRangeSelectionChanged HeatmapColorRangeSelectionChangedEvent = (int a) => { };
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            FillHeatmapSlider(this.colorIndicator,this.RSSIValuesWrapperCanvas,0);
            FillHeatmapSlider(this.colorIndicatorTwo,this.RSSIValuesWrapperCanvasTwo,1);
            FillHeatmapSlider(this.colorIndicatorThree,this.RSSIValuesWrapperCanvasThree,2);
            FillHeatmapSlider(this.colorIndicatorFour,this.RSSIValuesWrapperCanvasFour,3);
            FillHeatmapSlider(this.colorIndicatorFive,this.RSSIValuesWrapperCanvasFive,4);
            // Only values 0 to 4 check a radio; any other stored range leaves every radio
            // unchecked.
            switch (SurveyTabViewModel.Instance.SelectedColorRangeNumber)
            {
                case 0:
                    RadioZero.IsChecked = true;
                    break;
                case 1:
                    RadioOne.IsChecked = true;
                    break;
                case 2:
                    RadioTwo.IsChecked = true;
                    break;
                case 3:
                    RadioThree.IsChecked = true;
                    break;
                case 4:
                    RadioFour.IsChecked = true;
                    break;
            }
        }
        void FillHeatmapSlider(Canvas canvas, Canvas labelsCanvas, int number)
        {
            double lastTop = 0;
            // Strip i shows RSSI -i at top 3*i, so the strongest signal sits at the top and each
            // scale is 300 units tall.
            for (int i = 0; i < 100; i++)
            {
                Rectangle rect = new Rectangle();
                rect.Stroke = new SolidColorBrush(Colors.Red);
                // The index is negated so the color matches the negative RSSI in the tooltip.
                rect.Fill = HeatmapUtils.GetColorForNumber(-i, number);
                rect.Width = 20;
                rect.Height = 3;
                rect.ToolTip = "RSSI: -" + i.ToString();
                rect.Margin = new Thickness(0);
                rect.StrokeThickness = 0;
                Canvas.SetLeft(rect, 0);
                Canvas.SetTop(rect, lastTop);
                canvas.Children.Add(rect);
                if (i % 5 == 0)
                {
                    Label lbl = new Label();
                    lbl.Content = "-" + i.ToString();
                    lbl.Margin = new Thickness(0);
                    lbl.Foreground = Brushes.White;
                    lbl.FontSize = 10;
                    labelsCanvas.Children.Add(lbl);
                    Canvas.SetLeft(lbl, 0);
                    // Labels sit 9 units above their strip's top, so the label for i = 5 (strip
                    // top 15) goes at 6 and the label for i = 0 goes at -9.
                    Canvas.SetTop(lbl, lastTop - rect.Height * 3);
                }

                lastTop += rect.Height;
            }
        }

        private void RadioZero_Checked(object sender, RoutedEventArgs e)
        {
            var radio = sender as RadioButton;
            if (radio != null)
            {
                // The range comes from the sender's Tag and not from the handler's name, so any
                // radio wired here reports its own index; a non-numeric Tag makes Convert.ToInt32
                // throw.
                SurveyTabViewModel.Instance.SelectedColorRangeNumber = Convert.ToInt32(radio.Tag);
                this.HeatmapColorRangeSelectionChangedEvent(SurveyTabViewModel.Instance.SelectedColorRangeNumber);
            }
        }


    }
}
