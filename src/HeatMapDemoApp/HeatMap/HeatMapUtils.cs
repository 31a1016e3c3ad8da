/*
 * Maps a signal value to one of six fixed 20-step colour palettes, converts
 * hue/saturation/brightness to WPF colours, and builds arrow outlines and evenly spaced points for
 * drawing. Every palette lookup goes through GetColorForNumber, which fills two of the tables on
 * its first call and then sorts the absolute value into 5-unit buckets. The colour, geometry and
 * formatting helpers keep no state. LUSolver uses hypo to fill its distance matrix and
 * Print2DArray to log the points when a solve fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace HeatMapDemoApp.HeatMap
{
    /// <summary>
    /// All members are static, so the palette tables are shared by the whole process and every
    /// caller of GetColorForNumber sees a change to any of them.
    /// </summary>
    public class HeatmapUtils
    {
        /// <summary>
        /// One logger for the class. Inside a static initializer, GetCurrentMethod reports
        /// HeatmapUtils as the declaring type, so messages are tagged with this class.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Palette for slider value -1. It is empty here, and GetColorForNumber treats a non-empty
        /// Count as meaning both lazily filled tables are ready.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, System.Windows.Media.SolidColorBrush> RangeSliderMap = new Dictionary<int, System.Windows.Media.SolidColorBrush>();

        /// <summary>
        /// Palette for slider 0. It stays empty until the first colour lookup fills it.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, System.Windows.Media.SolidColorBrush> AirMagnetRangeSliderMapOne = new Dictionary<int, System.Windows.Media.SolidColorBrush>();

        /// <summary>
        /// Palette for slider 1. This table and those for sliders 2, 3 and 4-or-other are complete
        /// at type initialisation. Every table uses the keys 0, 5, ..., 95, one key per 5-unit
        /// bucket of the absolute signal value.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, System.Windows.Media.SolidColorBrush> AirMagnetRangeSliderMapTwo = new Dictionary<int, System.Windows.Media.SolidColorBrush>()
        {
            { 0, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 43, 6)) },
            { 5, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 61, 63)) },
            { 10, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 105, 66)) },
            { 15, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(249, 128, 88)) },
            { 20, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(252, 158, 118)) },

            { 25, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(38, 2, 187)) },
            { 30, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(65, 26, 223)) },
            { 35, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(125, 87, 245)) },
            { 40, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(157, 117, 247)) },
            { 45, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 160, 250)) },

            { 50, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 160, 250)) },
            { 55, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(253, 227, 70)) },
            { 60, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(251, 212, 52)) },
            { 65, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(251, 200, 43)) },
            { 70, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 178, 19)) },
            { 75, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(234, 159, 12)) },

            { 80, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(131,237,252)) },
            { 85, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(96,202,228)) },
            { 90, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(72,178,204)) },
            { 95, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(23,130,156)) }
        };

        /// <summary>
        /// Palette for slider 2, with the same 20 keys.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, System.Windows.Media.SolidColorBrush> AirMagnetRangeSliderMapThree = new Dictionary<int, System.Windows.Media.SolidColorBrush>() {
            { 0, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 132, 123)) },
            { 5, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 148, 123)) },
            { 10, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 167, 123)) },
            { 15, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 184, 123)) },
            { 20, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 201, 123)) },
            { 25, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 219, 123)) },

            { 30, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb( 245, 236, 124)) },
            { 35, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(232,242,123)) },
            { 40, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(215,242,124)) },
            { 45, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(197,242,123)) },

            { 50, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(197, 242, 123)) },
            { 55, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(180, 242, 124)) },
            { 60, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(162, 242, 123)) },
            { 65, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(145, 242, 123)) },
            { 70, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(134, 236, 129)) },
            { 75, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(134, 219, 146)) },
            { 80, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(134, 201, 163)) },
            { 85, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(134,184, 181)) },
            { 90, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(135,167, 198)) },
            { 95, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(134,149,215)) },
        };

        /// <summary>
        /// Palette for slider 3, with the same 20 keys.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, System.Windows.Media.SolidColorBrush> AirMagnetRangeSliderMapFour = new Dictionary<int, System.Windows.Media.SolidColorBrush>() {
            { 0, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 128, 248)) },
            { 5, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(175, 51, 177)) },
            { 10, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 72, 207)) },
            { 15, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(185, 49, 155)) },
            { 20, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(151, 225, 222)) },
            { 25, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(117, 176, 216)) },

            { 30, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(189, 173, 224)) },
            { 35, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(88, 128, 152)) },
            { 40, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(131, 110,179)) },
            { 45, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 89, 179)) },

            { 50, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 89, 179)) },
            { 55, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(185, 228, 176)) },
            { 60, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(197, 191, 86)) },
            { 65, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(114, 194, 119)) },
            { 70, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(142, 181, 50)) },
            { 75, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 123, 28)) },
            { 80, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 208, 168)) },
            { 85, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(248,182,93)) },
            { 90, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255,59,71)) },
            { 95, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255,47,7)) },
        };

        /// <summary>
        /// Palette for every slider number not matched earlier. This includes negatives other than
        /// -1 and any value above 3.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, System.Windows.Media.SolidColorBrush> AirMagnetRangeSliderMapFive = new Dictionary<int, System.Windows.Media.SolidColorBrush>() {
            { 0, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 104, 254)) },
            { 5, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 154, 253)) },
            { 10, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 204, 254)) },
            { 15, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 254,254)) },
            { 20, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0,254,208)) },
            { 25, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 254, 158)) },

            { 30, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 254, 108)) },
            { 35, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 254, 58)) },
            { 40, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0,254,58)) },
            { 45, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(9, 254, 9)) },

            { 50, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(53, 254, 1)) },
            { 55, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(152, 254, 0)) },
            { 60, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(202, 254, 3)) },
            { 65, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255,255,125)) },
            { 70, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 5)) },
            { 75, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 202, 100)) },
            { 80, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 182,2 )) },
            { 85, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 152, 0)) },
            { 90, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 102, 0)) },
            { 95, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 52, 0)) },
            
        };


        /// <summary>
        /// Fills the slider 0 table with keys 0 to 95 in steps of 5. It assigns through the indexer
        /// rather than Add, so a repeat call overwrites entries instead of throwing on duplicate
        /// keys.
        /// </summary>
        private static void PopulateAirMagnentStandardSlider()
        {
            AirMagnetRangeSliderMapOne[0] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(3, 50, 181));
            AirMagnetRangeSliderMapOne[5] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(3, 100, 201));
            AirMagnetRangeSliderMapOne[10] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 150, 214));
            AirMagnetRangeSliderMapOne[15] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 200, 234));
            AirMagnetRangeSliderMapOne[20] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(1, 230, 245));
            AirMagnetRangeSliderMapOne[25] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 255));

            AirMagnetRangeSliderMapOne[30] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 254, 206));
            AirMagnetRangeSliderMapOne[35] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(3, 255, 161));
            AirMagnetRangeSliderMapOne[40] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(9, 254, 119));
            AirMagnetRangeSliderMapOne[45] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(3, 255, 79));

            AirMagnetRangeSliderMapOne[50] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(15, 255, 0));
            AirMagnetRangeSliderMapOne[55] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(91, 254, 2));
            AirMagnetRangeSliderMapOne[60] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(140, 255, 0));
            AirMagnetRangeSliderMapOne[65] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(199, 255, 0));
            AirMagnetRangeSliderMapOne[70] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(230, 255, 3));

            AirMagnetRangeSliderMapOne[75] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(230, 255, 3));
            AirMagnetRangeSliderMapOne[80] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 226, 0));
            AirMagnetRangeSliderMapOne[85] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(243, 204, 0));
            AirMagnetRangeSliderMapOne[90] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 181, 20));
            AirMagnetRangeSliderMapOne[95] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 164, 42));
        }

        /// <summary>
        /// Fills the slider -1 table. Clearing it first keeps a repeat call from mixing old and new
        /// entries and leaves exactly 20 keys.
        /// </summary>
        private static void PopulateCustomColorRangeForSlider()
        {
            RangeSliderMap.Clear();
            RangeSliderMap[0] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(3, 50, 181));
            RangeSliderMap[5] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(3, 100, 201));
            RangeSliderMap[10] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 150, 214));
            RangeSliderMap[15] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 200, 234));
            RangeSliderMap[20] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(1, 230, 245));
            RangeSliderMap[25] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 255));

            RangeSliderMap[30] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(132, 0, 0));
            RangeSliderMap[35] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(173, 0, 0));
            RangeSliderMap[40] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(204, 0, 0));
            RangeSliderMap[45] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));

            RangeSliderMap[50] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 51, 51));
            RangeSliderMap[55] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 102, 102));
            RangeSliderMap[60] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 153, 153));
            RangeSliderMap[65] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 51));
            RangeSliderMap[70] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 100));

            RangeSliderMap[75] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 153));
            RangeSliderMap[80] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 164, 42));
            RangeSliderMap[85] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 181, 20));
            RangeSliderMap[90] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 200, 50));
            RangeSliderMap[95] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 230, 90));
        }

        /// <summary>
        /// Returns the palette brush for the 5-unit bucket that holds |number|. Example: number
        /// -63.7 with slider 2 gives Abs 63.7, truncation 63, 63 / 5 = 12 and 12 * 5 = 60, so key
        /// 60 of the slider 2 table is returned. Values of 100 or more in size produce a key above
        /// 95 and get the default brush instead. The brush returned is the instance stored in the
        /// table, so all callers share it.
        /// </summary>
        public static System.Windows.Media.SolidColorBrush GetColorForNumber(double number, int sliderToUse)
        {
            // Lazy fill on the first call. Both tables are filled together because this single
            // Count check guards both.
            if(RangeSliderMap.Count == 0)
            {
                HeatmapUtils.PopulateAirMagnentStandardSlider();

                HeatmapUtils.PopulateCustomColorRangeForSlider();
            }
		    System.Collections.Generic.Dictionary<int, System.Windows.Media.SolidColorBrush> colorsMap = null;

            // Slider selection: -1 picks RangeSliderMap, 0 to 3 pick the fixed tables in order,
            // and any other value, such as -2 or 7, picks the slider 4 table.
            if (sliderToUse == -1)
            {
                colorsMap = HeatmapUtils.RangeSliderMap;
            }
            else if(sliderToUse == 0)
            {
                colorsMap = HeatmapUtils.AirMagnetRangeSliderMapOne;
            }
            else if (sliderToUse == 1)
            {
                colorsMap = HeatmapUtils.AirMagnetRangeSliderMapTwo;
            }
            else if (sliderToUse == 2)
            {
                colorsMap = HeatmapUtils.AirMagnetRangeSliderMapThree;
            }
            else if (sliderToUse == 3)
            {
                colorsMap = HeatmapUtils.AirMagnetRangeSliderMapFour;
            }
            else
            {
                colorsMap = HeatmapUtils.AirMagnetRangeSliderMapFive;
            }

            // Abs makes -45 and 45 share a colour. The cast truncates toward zero, so 44.9 becomes
            // 44 and lands in bucket 40.
            int index = (int)Math.Abs(number);

            // This default is returned, with an error logged, whenever the bucket key is absent,
            // which for these tables means |number| of 100 or more.
            System.Windows.Media.SolidColorBrush color = System.Windows.Media.Brushes.Violet;

            // Integer division floors the non-negative index to a multiple of 5: 97 / 5 = 19 and
            // 19 * 5 = 95.
            int Div = index / 5;

            int mult = Div * 5;

            if (colorsMap.ContainsKey(mult))
            {
                color = colorsMap[mult];
                return color;
            }
            else
            {
                HeatmapUtils.logger.Error("Can't find above index into RangeSlider color mapping map...");
                return color;
            }
        }

        /// <summary>
        /// Builds a new Color from the brush's alpha, red, green and blue channels. The result is a
        /// WPF media Color, not a System.Drawing colour. A null brush throws NullReferenceException
        /// on the first access to Color.
        /// </summary>
        public static System.Windows.Media.Color WpfBrushToDrawingColor(System.Windows.Media.SolidColorBrush br)
        {
            return System.Windows.Media.Color.FromArgb(br.Color.A, br.Color.R, br.Color.G, br.Color.B);
        }

        /// <summary>
        /// Converts hue, saturation and brightness, each expected in 0 to 1, to a WPF Color. Hue
        /// wraps by its fractional part, so 1.25 and -0.75 both act as 0.25. Example: hue 0.5,
        /// saturation 1 and brightness 1 give h = 3, f = 0, p = 0, q = 1 and t = 0, and case 3
        /// yields (0, 255, 255).
        /// </summary>
        public static System.Windows.Media.Color HSBtoRGB(float hue, float saturation, float brightness, float alpha = 1.0f)
        {
            int r = 0, g = 0, b = 0;
            // With zero saturation there is no hue, so every channel is the brightness scaled to
            // 0-255 and rounded; brightness 0.5 gives 127.5 + 0.5, truncated to 128.
            if (saturation == 0)
            {
                int gray = (int)(brightness * 255.0f + 0.5f);
                r = gray; g = gray; b = gray;
            }
            else
            {
                // h is the hue scaled to six sectors in [0, 6). Its integer part selects the case
                // below, and f is the position within that sector.
                var h = (hue - (float)Math.Floor(hue)) * 6.0f;
                var f = h - (float)Math.Floor(h);
                // p, q and t are the lowest, falling and rising channel levels of the sector. Each
                // case gives brightness to the dominant channel and two of these levels to the
                // others.
                var p = brightness * (1.0f - saturation);
                var q = brightness * (1.0f - saturation * f);
                var t = brightness * (1.0f - (saturation * (1.0f - f)));
                switch ((int)h)
                {
                    case 0:
                        // Adding 0.5 before the int cast rounds to the nearest integer for the
                        // non-negative values that in-range inputs produce.
                        r = (int)(brightness * 255.0f + 0.5f);
                        g = (int)(t * 255.0f + 0.5f);
                        b = (int)(p * 255.0f + 0.5f);
                        break;
                    case 1:
                        r = (int)(q * 255.0f + 0.5f);
                        g = (int)(brightness * 255.0f + 0.5f);
                        b = (int)(p * 255.0f + 0.5f);
                        break;
                    case 2:
                        r = (int)(p * 255.0f + 0.5f);
                        g = (int)(brightness * 255.0f + 0.5f);
                        b = (int)(t * 255.0f + 0.5f);
                        break;
                    case 3:
                        r = (int)(p * 255.0f + 0.5f);
                        g = (int)(q * 255.0f + 0.5f);
                        b = (int)(brightness * 255.0f + 0.5f);
                        break;
                    case 4:
                        r = (int)(t * 255.0f + 0.5f);
                        g = (int)(p * 255.0f + 0.5f);
                        b = (int)(brightness * 255.0f + 0.5f);
                        break;
                    case 5:
                        r = (int)(brightness * 255.0f + 0.5f);
                        g = (int)(p * 255.0f + 0.5f);
                        b = (int)(q * 255.0f + 0.5f);
                        break;
                }
            }
            // Convert.ToByte rounds the alpha and throws OverflowException for anything outside
            // 0-255. So alpha above 1 or below 0, or brightness above 1, fails here instead of
            // being clamped.
            return System.Windows.Media.Color.FromArgb(Convert.ToByte(255.0f * alpha), Convert.ToByte(r), Convert.ToByte(g), Convert.ToByte(b));
        }

        /// <summary>
        /// Euclidean length of (x, y). NaN or infinite inputs carry through to the result.
        /// </summary>
        public static double hypo(double x, double y)
        {
            return Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
        }

        // Print the matrix
        public static string PrintArray<T>(T[] matrix)
        {
            // Writes the bracketed, comma-joined elements to the console and returns an empty
            // string, so nothing appears if the return value is put into a log message.
            Console.WriteLine("[" + string.Join(",", matrix) + "]");
            return "";
        }

        /// <summary>
        /// Formats a 2-D array one row per line, with each element followed by a comma and a tab.
        /// Example: {{1, 2}, {3, 4}} gives "[[1,\t2,\t]\n[3,\t4,\t]\n]" with real tabs and
        /// newlines.
        /// </summary>
        public static string Print2DArray<T>(T[,] matrix)
        {
            string str = "";
            str = "[";
            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                str = str + "[";
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    str = (str + (matrix[i, j] + "," + "\t"));
                }
                str = str + "]";
                str += "\n";
            }
            str = str + "]";

            return str;
        }

        /// <summary>
        /// Extract a sub array
        /// </summary>
        public static T[] SubArray<T>(T[] array, int offset, int length)
        {
            // Returns a new array of length elements copied from offset onward. A negative length
            // already fails when the array is created. Array.Copy throws if offset is negative or
            // offset + length exceeds the source length.
            T[] result = new T[length];
            Array.Copy(array, offset, result, 0, length);
            return result;
        }

        // calculate vectors
        // normalize resulting vector
        // per-elementi multiply with length
        // create ponts with vector sums

        public static System.Windows.Media.PointCollection CreateLineWithArrowPointCollection(System.Windows.Point startPoint, System.Windows.Point endPoint, double lineWidth)
        {

            // Builds the seven-vertex outline of a shaft of width lineWidth ending in a triangular
            // head. Example: start (0, 0), end (100, 0) and lineWidth 2 give direction (1, 0),
            // perpendicular (0, 1) and half width 1. The head length is min(100 * 0.3, 2 *
            // 3.73205081) ≈ 7.46 and the barb offset is 4. The points are (100, 0), (92.54, 4),
            // (92.54, 1), (0, 1), (0, -1), (92.54, -1) and (92.54, -4).
            double widthRatio = 0.3;
            double headlenRatio = 3.73205081;

            // Calculate a vector for reuse
            System.Windows.Vector vec1 = endPoint - startPoint;

            // Normalize vec1 into vec2
            System.Windows.Vector vec2 = vec1;
            // If start and end coincide, the vector has zero length and normalising divides by
            // zero. Every point built from vec2, which is all but the tip, then comes out NaN.
            vec2.Normalize();

            // Create a perpendicular vector that can be used to form the arrows
            System.Windows.Vector vAttach = new System.Windows.Vector(-vec2.Y, vec2.X);

            // Find Poitns on the line at the correct distance apart
            System.Windows.Vector vHalfWidth = vAttach * lineWidth * 0.5;

            // Find the length of the arrow
            double length = vec1.Length;


            //Arrow head length must have limits based on with in order
            //not to result in bery sharp arrow heads for small lineWidths.
            //Limits are determined experimentaly.
            double tmpLen = lineWidth * headlenRatio;
            double headLen;
            // The shorter of the two lengths wins. A 10-unit line with lineWidth 2 gets a 3-unit
            // head instead of 7.46, so the head never covers more than 30% of the line.
            if (length * widthRatio < tmpLen)
                headLen = length * widthRatio;
            else
                headLen = tmpLen;


            //limits for the width of the line behind the arrow
            double tmpLW;
            // The barb offset steps from 3 to 4 and then grows as 1.5 * lineWidth. At lineWidth
            // 2.66 it is 4, while 1.5 * 2.67 is about 4.005, so the head never narrows as the line
            // widens.
            if (lineWidth <= 1.5) tmpLW = 3.0;
            else if (lineWidth <= 2.66) tmpLW = 4.0;
            else tmpLW = 1.5 * lineWidth;
            // Unlike vHalfWidth, this offset is not halved: tmpLW is already the distance from the
            // centre line to each barb.
            System.Windows.Vector vAttachMoreWidth = vAttach * tmpLW;

            System.Windows.Media.PointCollection arrowPoints = new System.Windows.Media.PointCollection(7);
            // Base of the head on the centre line, headLen back from the tip. The shaft corners
            // and the barbs are offset from this point.
            System.Windows.Point arrowWidthPoint = endPoint - vec2 * headLen;

            // Each point is followed by its neighbour on the outline. Joining them in order and
            // closing back to the tip traces the arrow without the edges crossing.
            arrowPoints.Add(endPoint);
            arrowPoints.Add(arrowWidthPoint + vAttachMoreWidth);
            arrowPoints.Add(arrowWidthPoint + vHalfWidth);
            arrowPoints.Add(startPoint + vHalfWidth);
            arrowPoints.Add(startPoint - vHalfWidth);
            arrowPoints.Add(arrowWidthPoint - vHalfWidth);
            arrowPoints.Add(arrowWidthPoint - vAttachMoreWidth);
            return arrowPoints;

        }

        /// <summary>
        /// Returns count + 2 evenly spaced points from a to b inclusive, splitting the segment into
        /// count + 1 equal parts. Example: a (0, 0), b (10, 0) and count 1 make count 2, dist 5 and
        /// angle 0, giving (0, 0), (5, 0) and (10, 0). With count 0 only a and b are returned. If a
        /// equals b, Atan2(0, 0) is 0 and every point equals a.
        /// </summary>
        public static System.Collections.Generic.IList<System.Windows.Point> SplitLine(System.Windows.Point a, System.Windows.Point b, int count)
        {
            count = count + 1;
            var dX = a.X - b.X;
            var dY = a.Y - b.Y;
            var dist = Math.Sqrt(dX * dX + dY * dY) / count;
            // Points are stepped along this angle rather than interpolated between a and b, so the
            // last point equals b only up to floating-point rounding.
            var angle = Math.Atan2(b.Y - a.Y, b.X - a.X);
            // A capacity of count + 1 matches the number of points produced, since count has
            // already been incremented.
            var res = new System.Collections.Generic.List<System.Windows.Point>(count + 1);

            for (int i = 0; i <= count; i++)
            {
                var x = a.X + i * dist * Math.Cos(angle);
                var y = a.Y + i * dist * Math.Sin(angle);
                res.Add(new System.Windows.Point(x, y));
            }

            return res;
        }

    }

}
