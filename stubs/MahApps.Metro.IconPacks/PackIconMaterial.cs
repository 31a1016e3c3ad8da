// Stand-in for MahApps.Metro.IconPacks.PackIconMaterial and PackIconMaterialKind (the icon pack
// is not served here): a control that draws a simple symbol for its Kind in its Foreground,
// scaled to its size. Only the kinds this program uses are listed.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks
{
    /// <summary>
    /// Icons of the material pack that the program shows.
    /// </summary>
    public enum PackIconMaterialKind
    {
        None,
        ChevronDown,
        Cog,
        ContentCopy,
        Crosshairs,
        Delete,
        EyeOffOutline,
        EyeOutline,
        Filter,
        FilterRemove,
        Fire,
        FitToPageOutline,
        MagnifyMinusOutline,
        MagnifyPlusOutline,
        MapMarkerPath,
        PackageDown,
        Palette,
        PlaylistPlus,
        Redo,
        Router,
        Ruler,
        Speedometer,
        Undo,
        Upload,
        VectorPolygon,
        Wifi
    }

    /// <summary>
    /// Icon control; <see cref="Kind"/> selects the symbol drawn.
    /// </summary>
    public class PackIconMaterial : Control
    {
        /// <summary>Identifies the <see cref="Kind"/> property.</summary>
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconMaterialKind), typeof(PackIconMaterial),
                new FrameworkPropertyMetadata(PackIconMaterialKind.None, FrameworkPropertyMetadataOptions.AffectsRender));

        static PackIconMaterial()
        {
            ForegroundProperty.OverrideMetadata(typeof(PackIconMaterial),
                new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));
            WidthProperty.OverrideMetadata(typeof(PackIconMaterial), new FrameworkPropertyMetadata(16.0));
            HeightProperty.OverrideMetadata(typeof(PackIconMaterial), new FrameworkPropertyMetadata(16.0));
        }

        /// <summary>
        /// Icon shown.
        /// </summary>
        public PackIconMaterialKind Kind
        {
            get { return (PackIconMaterialKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        /// <summary>
        /// Draws the symbol of <see cref="Kind"/> centred and fitted to the control, on a
        /// transparent background so the whole area takes mouse clicks.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth, h = ActualHeight;
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));
            if (Kind == PackIconMaterialKind.None || w <= 0 || h <= 0)
            {
                return;
            }
            // This stub draws a single text character in the Segoe UI Symbol font, sized to 80% of
            // the smaller side. The real MahApps icon pack instead draws the vector path of the
            // chosen Material icon.
            FormattedText text = new FormattedText(Symbol(Kind), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI Symbol"), Math.Min(w, h) * 0.8, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(text, new Point((w - text.Width) / 2, (h - text.Height) / 2));
        }

        private static string Symbol(PackIconMaterialKind kind)
        {
            switch (kind)
            {
                case PackIconMaterialKind.ChevronDown: return "\u25BE";
                case PackIconMaterialKind.Cog: return "\u2699";
                case PackIconMaterialKind.ContentCopy: return "\u2750";
                case PackIconMaterialKind.Crosshairs: return "\u2316";
                case PackIconMaterialKind.Delete: return "\u2716";
                case PackIconMaterialKind.EyeOffOutline: return "\u25CC";
                case PackIconMaterialKind.EyeOutline: return "\u25C9";
                case PackIconMaterialKind.Filter: return "\u25BD";
                case PackIconMaterialKind.FilterRemove: return "\u2298";
                case PackIconMaterialKind.Fire: return "\u2668";
                case PackIconMaterialKind.FitToPageOutline: return "\u2922";
                case PackIconMaterialKind.MagnifyMinusOutline: return "\u2296";
                case PackIconMaterialKind.MagnifyPlusOutline: return "\u2295";
                case PackIconMaterialKind.MapMarkerPath: return "\u219D";
                case PackIconMaterialKind.PackageDown: return "\u21E9";
                case PackIconMaterialKind.Palette: return "\u25D1";
                case PackIconMaterialKind.PlaylistPlus: return "\u2630";
                case PackIconMaterialKind.Redo: return "\u21B7";
                case PackIconMaterialKind.Router: return "\u25A4";
                case PackIconMaterialKind.Ruler: return "\u2501";
                case PackIconMaterialKind.Speedometer: return "\u25D4";
                case PackIconMaterialKind.Undo: return "\u21B6";
                case PackIconMaterialKind.Upload: return "\u21E7";
                case PackIconMaterialKind.VectorPolygon: return "\u2B20";
                case PackIconMaterialKind.Wifi: return "\u25E0";
                default: return kind.ToString().Substring(0, 1);
            }
        }
    }
}
