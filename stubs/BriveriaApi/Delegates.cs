// Stand-in for the maker's web-API library (assembly BriveriaApi): the event delegates that the host's plug-in
// contract shares with it.
namespace BriveriaApi
{
    public delegate void EventHandlerThemeChanged(int style, int theme);

    public delegate void EventHandlerLanguageChanged(string oldLanguageCode, string newLanguageCode);
}
