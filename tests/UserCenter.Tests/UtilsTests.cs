using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QRCoder;
using UserCenter.Utils;
using Xunit;

namespace UserCenter.Tests
{
    public class UserProfileDataTests
    {
        [Fact]
        public void SsoDataGoesToJsonAndBack()
        {
            var sso = new Dictionary<string, string>
            {
                { "login", "ann" }, { "email", "ann@mail.example" }, { "nick_name", "Ann" },
                { "country", "USA" }, { "active", "1" }, { "birthdate", "1990/01/02" }
            };
            var profile = new UserProfileData();
            profile.InitSso4(sso);

            JObject json = profile.ToJObject();
            Assert.Equal("ann@mail.example", json.Value<string>("EMail"));
            Assert.Equal("Ann", json.Value<string>("NickName"));
            Assert.Equal("1", json.Value<string>("Active"));

            Dictionary<string, string> back = profile.ToSso4();
            foreach (var pair in sso)
            {
                Assert.Equal(pair.Value, back[pair.Key]);
            }

            var same = new UserProfileData();
            same.InitSso4(back);
            Assert.True(same.IsEqual(profile));
            same.NickName = "Bob";
            Assert.False(same.IsEqual(profile));
        }
    }

    public class AsyncTaskManagerTests
    {
        [Fact]
        public async Task AlwaysTaskRunsAndCallsItsDoneFunction()
        {
            var done = new TaskCompletionSource<object>();
            int runs = 0;
            await AsyncTaskManager.GetInstance().AddTask(
                (p) => { Interlocked.Increment(ref runs); return (string)p == "in"; }, "in",
                (p) => { done.TrySetResult(p); return p; }, "out", null,
                AsyncTaskManager.AsyncTaskTrigger.Always, null, "test");

            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(5000)));
            Assert.Equal("out", await done.Task);
            Assert.Equal(1, runs);
        }

        [Fact]
        public async Task FailedManualTaskRunsAgainOnTheNextDoItem()
        {
            var manager = AsyncTaskManager.GetInstance();
            int runs = 0;
            int id = await manager.AddTask((p) => Interlocked.Increment(ref runs) > 1, null,
                (p) => p, "out", null, AsyncTaskManager.AsyncTaskTrigger.Manual, null, "retry");

            await manager.DoItem(id);
            await manager.DoItem(id);

            Assert.Equal(2, runs);
            Assert.Equal("out", await manager.DoItem(id));
        }

        [Fact]
        public async Task ThrowingDoneCallbackOnADoneTaskLeavesTheListUsable()
        {
            var manager = AsyncTaskManager.GetInstance();
            int id = await manager.AddTask((p) => true, null,
                (p) => throw new System.InvalidOperationException("done"), null, null,
                AsyncTaskManager.AsyncTaskTrigger.Manual, null, "done throws");

            await manager.DoItem(id);
            await manager.DoItem(id);

            Assert.True(manager.m_TaskListLocker.Wait(5000));
            manager.m_TaskListLocker.Release();
        }
    }

    public class HyperlinkTextBlockUtilsTests
    {
        [Fact]
        public void TextsAndAddressesWithAmpersandsMakeWellFormedLinkXml()
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(HyperlinkTextBlockUtils.GetHyperLinkStringXML("Terms & conditions: see here", "here", "http://localhost/terms?a=1&b=2"));
            Assert.Equal("Terms & conditions: see ", doc.DocumentElement.FirstChild.InnerText);
            Assert.Equal("http://localhost/terms?a=1&b=2", doc.DocumentElement.LastChild.Attributes["href"].Value);

            doc.LoadXml(HyperlinkTextBlockUtils2.GetHyperLinkStringXML("Read the terms.",
                new Dictionary<string, KeyValuePair<string, string>> { { "terms", new KeyValuePair<string, string>("Terms & conditions", "http://localhost/terms") } }));
            Assert.Equal("Terms & conditions", doc.DocumentElement.ChildNodes[1].InnerText);
        }
    }

    public class BitmapByteQRCodeTests
    {
        [Fact]
        public void BitmapHoldsOnePixelPerModuleWithTheFinderCornerDark()
        {
            QRCodeData data = new QRCodeGenerator().CreateQrCode("UserCenter", QRCodeGenerator.ECCLevel.Q);
            int modules = data.ModuleMatrix.Count;
            byte[] bmp = new UserCenter.Utils.BitmapByteQRCode(data).GetGraphic(1, new byte[] { 0, 0, 0 }, new byte[] { 255, 255, 255 });

            Assert.Equal((byte)'B', bmp[0]);
            Assert.Equal((byte)'M', bmp[1]);
            Assert.Equal(modules, bmp[18] | bmp[19] << 8);
            Assert.Equal(modules, bmp[20] | bmp[21] << 8);
            int rowBytes = modules * 3 + modules % 4;
            Assert.Equal(26 + modules * rowBytes + 2, bmp.Length);
            // Rows are stored bottom-up: the last row written is the top row of the code.
            int topRow = 26 + (modules - 1) * rowBytes;
            for (int x = 0; x < modules; x++)
            {
                byte expected = data.ModuleMatrix[0][x] ? (byte)0 : (byte)255;
                Assert.Equal(expected, bmp[topRow + x * 3]);
            }
        }
    }

    public class LanguageManagerTests
    {
        [Fact]
        public void ModifyAppNameReplacesPlaceholders()
        {
            Assert.Equal("Open GlideX in MyBRIVERIA", LanguageManager.ModifyAppName("Open <%GlideX%> in <%MyBRIVERIA%>", false));
            Assert.Equal("多屏助手（GlideX）", LanguageManager.ModifyAppName("<%GlideXAppName%>", true));
            Assert.Equal("\u200E多屏助手（GlideX）\u200E\u200F", LanguageManager.ModifyAppName("<%GlideX%>", true, true));
        }
    }
}
