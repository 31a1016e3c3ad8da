// Stand-in for MahApps.Metro.ThemeManager and its theme type (MahApps.Metro is not served here):
// keeps one small theme dictionary (window background, foreground and accent brushes) merged into
// the application's resources and swaps it when the theme changes.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    /// <summary>
    /// A named theme ("Light.Blue", "Dark.Blue"): base colour scheme plus accent, and its brushes.
    /// </summary>
    public class Theme
    {
        /// <summary>
        /// Builds the theme of the given name; a name starting with "Dark" gives the dark scheme.
        /// </summary>
        public Theme(string name)
        {
            Name = name;
            BaseColorScheme = name.StartsWith("Dark", StringComparison.OrdinalIgnoreCase) ? "Dark" : "Light";
            bool dark = BaseColorScheme == "Dark";
            Resources = new ResourceDictionary
            {
                ["MahApps.Brushes.ThemeBackground"] = new SolidColorBrush(dark ? Color.FromRgb(37, 37, 37) : Colors.White),
                ["MahApps.Brushes.ThemeForeground"] = new SolidColorBrush(dark ? Colors.White : Colors.Black),
                ["MahApps.Brushes.Accent"] = new SolidColorBrush(Color.FromRgb(17, 158, 218))
            };
        }

        /// <summary>Full name, base scheme and accent joined by a dot.</summary>
        public string Name { get; }

        /// <summary>"Light" or "Dark".</summary>
        public string BaseColorScheme { get; }

        /// <summary>Brushes this theme puts into the application's resources.</summary>
        public ResourceDictionary Resources { get; }
    }

    /// <summary>
    /// Switches the application's theme dictionary.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Gives the theme of the given name ("Light.Blue", "Dark.Blue").
        /// </summary>
        public static Theme GetTheme(string name)
        {
            return new Theme(name);
        }

        /// <summary>
        /// Replaces the application's theme dictionary by the one of <paramref name="theme"/>.
        /// </summary>
        public static Theme ChangeTheme(Application app, Theme theme)
        {
            var merged = app.Resources.MergedDictionaries;
            foreach (ResourceDictionary old in merged.Where(d => d.Contains(ThemeMarkerKey)).ToList())
            {
                merged.Remove(old);
            }
            theme.Resources[ThemeMarkerKey] = theme.Name;
            merged.Add(theme.Resources);
            return theme;
        }

        /// <summary>
        /// Keeps the current accent and switches the base colour scheme to "Light" or "Dark".
        /// </summary>
        public static Theme ChangeThemeBaseColor(Application app, string baseColor)
        {
            return ChangeTheme(app, GetTheme(baseColor + ".Blue"));
        }

        private const string ThemeMarkerKey = "MahApps.Theme.Name";
    }
}
