// Stand-in for the maker's shared definitions (namespace Briveria.Custom, shipped in BriveriaApi): the styles of
// the host's loading page that the plug-in asks for through EventAppLoadingPageShow.
namespace Briveria.Custom
{
    public static class EA
    {
        public enum LOADING_PAGE_STYLE
        {
            HIDE = 0,
            ONLY_LOADING = 1,
            NEXT_MSG_BOX = 2
        }
    }
}
