/*
 * Tells WPF that the default styles of this part's controls (the charts, TreeMap, VerticalTextBlock,
 * FormattedTextBlock) are in this assembly's Themes/generic.xaml.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
