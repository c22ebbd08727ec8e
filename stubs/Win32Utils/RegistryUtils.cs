// Stand-in for the maker's Windows helper library (Win32Utils): RegistryUtils, which the plug-in's PluginModel.cs
// imports with `using static`; it uses none of its members, so none is declared.
namespace Win32Utils
{
    public static class RegistryUtils
    {
    }
}
