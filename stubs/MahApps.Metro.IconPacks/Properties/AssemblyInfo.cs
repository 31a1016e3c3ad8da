// Stand-in for the MahApps.Metro.IconPacks library (not served here): maps the library's XAML
// namespace onto the stand-in's CLR namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/iconpacks", "iconPacks")]
