// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the interface that the
// host loads through MEF and the delegates of its events, in the string-shaped form that UserCenterRootV3
// implements and calls on its child plug-in.
using System.Collections.Generic;
using BriveriaApi;

namespace BRIVERIAPluginInterface
{
    public delegate void EventHandlerReceivePluginData(int senderID, string receiveData);

    public delegate void EventHandlerRequestPluginData(int senderID, string receiverPath, string jsonArg, EventHandlerReceivePluginData receiveEvent);

    public delegate void EventHandlerLoadingPageShow(int style, string loadingText);

    public interface IASUSPlugin
    {
        event EventHandlerReceivePluginData EventReceivePluginData;
        event EventHandlerThemeChanged EventThemeChanged;
        event EventHandlerLanguageChanged EventLanguageChanged;
        event EventHandlerRequestPluginData EventRequestPluginData;
        event EventHandlerLoadingPageShow EventAppLoadingPageShow;

        void Initial();
        int GetPluginID();
        void SetPluginID(int pluginID);
        string GetPluginName();
        string GetPluginDisplayName();
        string GetPluginIcon(int style, int theme);
        string GetChildPluginPath();
        void SetChildPlugin(IEnumerable<IASUSPlugin> childPlugins);
        string GetPluginData(int senderID, string jsonArg);
        void SetPluginData(int senderID, string jsonArg, object obj = null);
        void SetPluginUpdateMsg(int msg);
        void SetPluginCOMMPath(string pluginCOMMPath);
        void ReceivePluginDataCallback(int senderID, string receiveData);
        void LanguageChangeCallback(object sender, string languageCode);
        void UIThemeChangeCallback(int style, int theme);
    }
}
