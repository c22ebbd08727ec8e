// Stand-in for the maker's base UI library (assembly BriveriaBaseUI): the styles of the host's loading overlay
// that a plug-in asks for through its EventAppLoadingPageShow event (0 hides it; 2 is the big overlay, which the
// pages also send with a message text).
namespace BaseUI.Dialog
{
    public class APP_DialogDefine
    {
        public static class AppLoadingShowType
        {
            public const int DISMISS_LOADING = 0;
            public const int BIG_LOADING_WITH_MESSAGE = 2;
        }
    }
}
