using Newtonsoft.Json.Linq;
using UserCenter.Utils;
using Xunit;

namespace UserCenter.Tests
{
    /// <summary>
    /// What passes between the host and the root: the command objects the root sends to "MainWindow" and the
    /// language code it takes from what the host sends. The root itself is a WPF page and cannot load here.
    /// </summary>
    public class HostTests
    {
        // How the root (ReceivePluginDataCallback, GetPluginData) and the example host read a command.
        private static (string Command, JArray Parameters, JObject Param0) Read(JObject sent)
        {
            JObject received = JObject.Parse(sent.ToString());
            JArray parameters = received.ContainsKey("Parameters") ? received.Value<JArray>("Parameters") : null;
            JObject param0 = parameters == null ? null : parameters.Count > 0 ? (JObject)parameters[0] : null;
            return (received.Value<string>("Command"), parameters, param0);
        }

        [Fact]
        public void CommandObjectsCarryWhatTheReceiverReadsAsParam0()
        {
            // The root's answer to QueryStopPlugin: the host closes only on Status OK.
            var answer = Read(MiscUtils.CreateCommandObject("QueryStopPlugin", "1.0.0.0", "Status", "OK"));
            Assert.Equal("QueryStopPlugin", answer.Command);
            Assert.Equal("OK", answer.Param0.Value<string>("Status"));

            // NavigateToPageForChild: the host reads the forward and the back path from param0.
            JObject paths = new JObject { { "ForwardCOMMPath", "MainWindow:UserCenterRoot/ExtendedWarranty" }, { "BackwardCOMMPath", "MainWindow:UserCenterRoot" } };
            var navigation = Read(MiscUtils.CreateCommandObject("NavigationByPath", "1.0.0.0", paths));
            Assert.Single(navigation.Parameters);
            Assert.Equal("MainWindow:UserCenterRoot/ExtendedWarranty", navigation.Param0.Value<string>("ForwardCOMMPath"));
            Assert.Equal("MainWindow:UserCenterRoot", navigation.Param0.Value<string>("BackwardCOMMPath"));

            // SwitchMainUI has no parameter: an empty list, so the reader gets no param0 rather than an error.
            var switchMainUI = Read(MiscUtils.CreateCommandObject("SwitchMainUI", "1.0.0.0"));
            Assert.Equal("SwitchMainUI", switchMainUI.Command);
            Assert.Empty(switchMainUI.Parameters);
            Assert.Null(switchMainUI.Param0);
            Assert.Empty(Read(MiscUtils.CreateCommandObject("SwitchMainUI", "1.0.0.0", (JObject)null)).Parameters);
        }

        [Fact]
        public void HostLanguageListGivesItsFirstCodeAsWritten()
        {
            Assert.Equal("de-DE", MiscUtils.GetFirstLanguageCode("de-DE,en-US"));
            Assert.Equal("ja-JP", MiscUtils.GetFirstLanguageCode(" ja-JP; en-US"));
            // LanguageManager matches the code exactly, case included.
            Assert.Equal("zh-Hant-TW", MiscUtils.GetFirstLanguageCode("zh-Hant-TW"));
            // Initial reads the code that ChangeLanguage stored and passes it through again: it must stay the same.
            Assert.Equal("pt-BR", MiscUtils.GetFirstLanguageCode(MiscUtils.GetFirstLanguageCode("pt-BR,pt-PT")));
        }

        [Fact]
        public void NoLanguageGivesAnEmptyCode()
        {
            // An empty code is English for LanguageManager; null would make its table lookup throw.
            Assert.Equal(string.Empty, MiscUtils.GetFirstLanguageCode(null));
            Assert.Equal(string.Empty, MiscUtils.GetFirstLanguageCode(""));
            Assert.Equal(string.Empty, MiscUtils.GetFirstLanguageCode("  "));
            Assert.Equal(string.Empty, MiscUtils.GetFirstLanguageCode(" , ;"));
        }
    }
}
