/*
 * Survey-tab helpers of WFSUtils: loading the marker images that the program carries as WPF
 * resources under Resources/SurveyMarkers.
 */
using System;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace WiFiScanner
{
    public static partial class WFSUtils
    {
        /// <summary>
        /// Loads an image shipped as a WPF Resource under Resources/SurveyMarkers, given by file
        /// name (e.g. "wifi-marker.png"), from the given assembly or, when null, from this program.
        /// </summary>
        public static BitmapImage LoadBitmapFromResource(string fileName, Assembly assembly = null)
        {
            if (assembly == null)
            {
                assembly = typeof(WFSUtils).Assembly;
            }
            Uri uri = new Uri("pack://application:,,,/" + assembly.GetName().Name + ";component/Resources/SurveyMarkers/" + fileName, UriKind.Absolute);
            return new BitmapImage(uri);
        }
    }
}
