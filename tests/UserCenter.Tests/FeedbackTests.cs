using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;
using UserCenter.Utils;
using Xunit;

namespace UserCenter.Tests
{
    /// <summary>
    /// Feedback as the overlay sends it: FeedbackHubManager from CreateFeedback to the case the stand-in stores, and the
    /// report codes of the second feedback control.
    /// </summary>
    [Collection("Store")]
    public class FeedbackTests : IDisposable
    {
        private readonly string m_Store;
        private readonly string m_PreviousStore;

        public FeedbackTests()
        {
            m_PreviousStore = Environment.GetEnvironmentVariable(LocalStore.FolderVariable);
            m_Store = Path.Combine(Path.GetTempPath(), "feedback-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_Store);
            Environment.SetEnvironmentVariable(LocalStore.FolderVariable, m_Store);
            // The manager keeps the local data folder of its first use: a new one for each test's store.
            typeof(FeedbackHubManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(LocalStore.FolderVariable, m_PreviousStore);
            try
            {
                Directory.Delete(m_Store, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>What the manager reports for one feedback id: its percents, and its failure.</summary>
        private class Progress
        {
            public readonly List<int> Percents = new List<int>();
            public readonly TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public string FailMessage;
        }

        /// <summary>Starts the feedback and waits until it reaches 100 percent (true) or fails (false).</summary>
        private static async Task<bool> Run(int id, Progress progress)
        {
            FeedbackHubManager manager = FeedbackHubManager.GetInstance();
            FeedbackHubManager.FeedbackComplete complete = (i, percent) =>
            {
                if (i != id) return;
                lock (progress.Percents) progress.Percents.Add(percent);
                if (percent == 100) progress.Done.TrySetResult(true);
            };
            FeedbackHubManager.FeedbackFail fail = (i, message) =>
            {
                if (i != id) return;
                progress.FailMessage = message;
                progress.Done.TrySetResult(false);
            };
            manager.FeedbackCompleteHandler += complete;
            manager.FeedbackFailHandler += fail;
            try
            {
                manager.StartFeedback(id);
                Assert.Same(progress.Done.Task, await Task.WhenAny(progress.Done.Task, Task.Delay(10000)));
                return await progress.Done.Task;
            }
            finally
            {
                manager.FeedbackCompleteHandler -= complete;
                manager.FeedbackFailHandler -= fail;
            }
        }

        /// <summary>A feedback as FeedbackHubControl builds it for the sad face (with the log) or the happy one.</summary>
        private static FeedbackHubManager.FeedbackInformationObject Feedback(int star, string caseType, string caseData, string email = "ann@mail.example")
        {
            return new FeedbackHubManager.FeedbackInformationObject(email, caseType, caseData, star, "2024-05-06 07:08:09",
                star == 1, 0, string.Empty, "YOUR_FEEDBACK_KEY", "Model X", "MyBRIVERIA", "1.0", "", "10.0.22631", "BIOS 1",
                "en-US", false, true, star == 2 ? "" : "SN0001");
        }

        private static JObject Cases()
        {
            return LocalStore.Load("feedback").Value<JObject>("cases") ?? new JObject();
        }

        [Fact]
        public async Task SadFeedbackIsPostedWithItsLogZipAndReachesHundredPercent()
        {
            FeedbackHubManager manager = FeedbackHubManager.GetInstance();
            FileLogger3.WriteLog(FileLogger3.Module_Account, "The app closed.");
            var fio = Feedback(1, "Malfunction", "The app closes when I open it.");

            int id = await manager.CreateFeedback(fio);
            Assert.True(id > 0);
            Assert.True(fio.LogSize > 0);
            Assert.False(string.IsNullOrEmpty(fio.LogChecksum));

            var progress = new Progress();
            Assert.True(await Run(id, progress));
            Assert.Equal(new[] { 50, 100 }, progress.Percents);

            JProperty stored = Assert.Single(Cases().Properties());
            JObject sent = (JObject)stored.Value;
            Assert.Equal("ann@mail.example", sent.Value<string>("Email"));
            Assert.Equal("Malfunction", sent.Value<string>("CaseType"));
            Assert.Equal("The app closes when I open it.", sent.Value<string>("CaseData"));
            Assert.Equal(1, sent.Value<int>("Star"));
            Assert.True(sent.Value<bool>("HasLogFile"));
            Assert.Equal(fio.LogSize, sent.Value<long>("LogSize"));

            string file = Assert.Single(sent.Value<JArray>("Files").Values<string>());
            byte[] data = File.ReadAllBytes(Path.Combine(m_Store, file));
            Assert.Equal(fio.LogSize, data.LongLength);
            using (var zip = new ZipArchive(new MemoryStream(data)))
            {
                ZipArchiveEntry log = Assert.Single(zip.Entries, entry => entry.FullName.Replace('\\', '/') == "PluginLog/Account.log");
                Assert.Contains("The app closed.", new StreamReader(log.Open()).ReadToEnd());
            }
        }

        [Fact]
        public async Task HappyFeedbackIsPostedOnceWithoutLog()
        {
            FeedbackHubManager manager = FeedbackHubManager.GetInstance();

            var first = Feedback(2, "Good", "Good", "Good@feedback.example");
            var progress = new Progress();
            Assert.True(await Run(await manager.CreateFeedback(first), progress));
            Assert.Equal(new[] { 50, 100 }, progress.Percents);

            JObject sent = (JObject)Assert.Single(Cases().Properties()).Value;
            Assert.Equal("Good", sent.Value<string>("CaseType"));
            Assert.Equal(2, sent.Value<int>("Star"));
            Assert.False(sent.Value<bool>("HasLogFile"));
            Assert.Empty(sent.Value<JArray>("Files"));

            // a second happy face in the same run completes without a second case
            var again = new Progress();
            Assert.True(await Run(await manager.CreateFeedback(Feedback(2, "Good", "Good", "Good@feedback.example")), again));
            Assert.Equal(new[] { 50, 100 }, again.Percents);
            Assert.Single(Cases().Properties());
        }

        [Fact]
        public async Task RefusedPostFailsBeforeFiftyPercent()
        {
            FeedbackHubManager manager = FeedbackHubManager.GetInstance();
            var progress = new Progress();

            Assert.False(await Run(await manager.CreateFeedback(Feedback(1, "", "No type chosen")), progress));
            Assert.Empty(progress.Percents);
            Assert.False(string.IsNullOrEmpty(progress.FailMessage));
            Assert.Empty(Cases().Properties());
        }

        [Fact]
        public async Task FailedUploadFailsThenResumesWithoutPostingAgain()
        {
            FeedbackHubManager manager = FeedbackHubManager.GetInstance();
            // a file where the stand-in puts the uploads: every upload try fails
            string blocker = Path.Combine(m_Store, "feedback");
            File.WriteAllText(blocker, "in the way");

            int id = await manager.CreateFeedback(Feedback(1, "Others", "Upload it later."));
            var progress = new Progress();
            Assert.False(await Run(id, progress));
            Assert.Equal(new[] { 50 }, progress.Percents);
            Assert.Contains("could not be stored", progress.FailMessage);
            JObject sent = (JObject)Assert.Single(Cases().Properties()).Value;
            Assert.Empty(sent.Value<JArray>("Files"));

            // as the root does when the network is back: start the same id again
            File.Delete(blocker);
            var resumed = new Progress();
            Assert.True(await Run(id, resumed));
            Assert.Equal(new[] { 50, 100 }, resumed.Percents);
            sent = (JObject)Assert.Single(Cases().Properties()).Value;
            Assert.Single(sent.Value<JArray>("Files"));
        }

        [Fact]
        public void ToJObjectSendsEveryFieldUnderItsName()
        {
            var fio = new FeedbackHubManager.FeedbackInformationObject("ann@mail.example", "ReportCode", "data", 1, "2024-05-06 07:08:09",
                true, 1234, "ABCD", "KEY", "Model X", "Caller", "2.0", "3.0", "10.0", "BIOS 1", "de-DE", true, false, "SN0001",
                "{\"reportCode\":\"X\"}");

            JObject json = fio.ToJObject();

            var expected = new JObject
            {
                { "Email", "ann@mail.example" }, { "CaseType", "ReportCode" }, { "CaseData", "data" }, { "Star", 1 },
                { "ClientTime", "2024-05-06 07:08:09" }, { "HasLogFile", true }, { "LogSize", 1234L }, { "LogChecksum", "ABCD" },
                { "TrackID", "KEY" }, { "ModelName", "Model X" }, { "CallerName", "Caller" }, { "CallerVersion", "2.0" },
                { "ServiceVersion", "3.0" }, { "OSVersion", "10.0" }, { "BiosVersion", "BIOS 1" }, { "Lang", "de-DE" },
                { "S_Mode", true }, { "IsASUSID", false }, { "SSN", "SN0001" }, { "Extra", "{\"reportCode\":\"X\"}" }
            };
            Assert.True(JToken.DeepEquals(expected, json), json.ToString());
            // the 19-argument form (FeedbackHubControl's) sends an empty Extra
            Assert.Equal("", Feedback(1, "Others", "x").ToJObject().Value<string>("Extra"));
        }

        [Fact]
        public void CreatedReportCodesValidate()
        {
            for (int i = 0; i < 200; i++)
            {
                string code = FeedbackHubManager.CreateReportCode();
                Assert.True(FeedbackHubManager.ValidateReportCode(code), code);
            }
        }

        [Fact]
        public void OtherTextAndCodesWithOneChangedCharacterAreRefused()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string code = FeedbackHubManager.CreateReportCode();

            foreach (string text in new[] { null, "", "report", "ABCDEFGHJK", code.Substring(1), code + "A", " " + code })
            {
                Assert.False(FeedbackHubManager.ValidateReportCode(text), text);
            }
            for (int i = 0; i < code.Length; i++)
            {
                foreach (char c in chars.Where(c => c != code[i]))
                {
                    string changed = code.Substring(0, i) + c + code.Substring(i + 1);
                    Assert.False(FeedbackHubManager.ValidateReportCode(changed), changed);
                }
            }
        }
    }
}
