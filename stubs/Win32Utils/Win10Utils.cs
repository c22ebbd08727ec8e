// Stand-in for the maker's Windows helper library (Win32Utils): Win10Utils, which the plug-in's EShopModel.cs
// imports with `using static`; it uses none of its members, so none is declared.
namespace Win32Utils
{
    public static class Win10Utils
    {
    }
}
