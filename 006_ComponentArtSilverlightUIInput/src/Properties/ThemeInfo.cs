using System.Windows;

// Under WPF, the default templates in Themes/generic.xaml are found only through this attribute.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
