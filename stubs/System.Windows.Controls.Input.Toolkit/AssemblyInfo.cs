// Stand-in for the WPF Toolkit's input assembly: the theme dictionary with AutoCompleteBox's look.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
