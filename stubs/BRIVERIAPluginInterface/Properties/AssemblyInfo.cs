// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): its controls take their
// default look from Themes/Generic.xaml in this assembly.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
