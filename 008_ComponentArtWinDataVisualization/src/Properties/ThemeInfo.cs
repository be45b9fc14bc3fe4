// Tells WPF to find the default control templates of part 008 in this assembly's Themes/generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
