using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BriveriaApi.Api.MemberCenter;
using BriveriaApi.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UserCenter.Utils;
using Xunit;

namespace UserCenter.Tests
{
    /// <summary>
    /// Sign-in and the session below their WPF root and pages: the profile the root builds from
    /// the signed-in account's SSO data, the user's cache files as the root names and codes them, the way back from
    /// the cache into the session at start-up, and the task queue that runs the profile refresh. Each test has its
    /// own store folder.
    /// </summary>
    [Collection("Store")]
    public class SessionTests
    {
        public SessionTests()
        {
            Environment.SetEnvironmentVariable(LocalStore.FolderVariable, Path.Combine(Path.GetTempPath(), "session-tests-" + Guid.NewGuid().ToString("N")));
        }

        // The NoLogin page's sign-in: the manager's LoginSuccessEvent carries what LoginManager_LoginSuccessEvent reads.
        private static LoginSuccessEventArg SignIn(string account)
        {
            LoginSuccessEventArg signedIn = null;
            EventHandler<LoginSuccessEventArg> handler = (sender, e) => signedIn = e;
            BriveriaSsoLoginManager manager = BriveriaSsoLoginManager.GetInstance();
            manager.LoginSuccessEvent += handler;
            try
            {
                manager.Login(account);
            }
            finally
            {
                manager.LoginSuccessEvent -= handler;
            }
            Assert.NotNull(signedIn);
            return signedIn;
        }

        // The user's cache file as UserCenterRootV3 writes it (SaveUserProfile) and reads it (_LoadEncryptedTextFile),
        // in the folder LoginManager_LoginSuccessEvent and RefreshUserData make for the account.
        private static string CacheFile(string cusid, string name)
        {
            string userPath = Path.Combine(Win32Utils.MiscUtils.GetLocalDataPath(), DataCoder.Coder("UserSpace", cusid, false));
            Directory.CreateDirectory(userPath);
            return Path.Combine(userPath, DataCoder.Coder(name, cusid, false) + ".bin");
        }

        private static void WriteCache(string cusid, string name, object data)
        {
            File.WriteAllText(CacheFile(cusid, name), DataCoder.Coder(JObject.FromObject(data).ToString(), cusid, true));
        }

        private static T ReadCache<T>(string cusid, string name)
        {
            return JsonConvert.DeserializeObject<T>(DataCoder.Decoder(File.ReadAllText(CacheFile(cusid, name)), cusid));
        }

        [Fact]
        public void SignInGivesTheProfileThatTheUsersCacheKeeps()
        {
            LoginSuccessEventArg e = SignIn("ann@mail.example");

            UserProfileData profile = new UserProfileData();
            profile.InitSso4(Win32Utils.MiscUtils.GetUserData2());
            Assert.Equal("ann@mail.example", profile.EMail);
            Assert.Equal("ann", profile.NickName);
            Assert.False(string.IsNullOrEmpty(profile.Country));
            WriteCache(e.CusId, "UserProfile", profile);
            WriteCache(e.CusId, "UserProfileExtra", new UserProfileExtraData { HasPassword = e.HasPassword, RegionFullName = "United States" });

            Assert.True(ReadCache<UserProfileData>(e.CusId, "UserProfile").IsEqual(profile));
            UserProfileExtraData extra = ReadCache<UserProfileExtraData>(e.CusId, "UserProfileExtra");
            Assert.Equal("United States", extra.RegionFullName);
            Assert.Equal(e.HasPassword, extra.HasPassword);
        }

        [Fact]
        public async Task StartUpPutsTheCachedProfileBackIntoTheSession()
        {
            BriveriaSsoLoginManager manager = BriveriaSsoLoginManager.GetInstance();
            SignIn("bob@mail.example");
            // SsoInitialUser reads the signed-in account, RefreshUserData then loads the cache of that account.
            JObject loginInfo = await manager.GetCurrentLoginAccountJson();
            string cusid = loginInfo.Value<string>("CUSID");
            string ticket = loginInfo.Value<string>("Ticket");

            UserProfileData cached = new UserProfileData();
            cached.InitSso4(Win32Utils.MiscUtils.GetUserData2());
            cached.FirstName = "Bob";
            cached.Active = "1";
            cached.Birthdate = "1990/01/02";
            WriteCache(cusid, "UserProfile", cached);

            int updates = 0;
            EventHandler<object> counter = (sender, id) => Interlocked.Increment(ref updates);
            manager.UserProfileUpdateEvent += counter;
            try
            {
                UserProfileData restored = ReadCache<UserProfileData>(cusid, "UserProfile");
                manager.SetUserData(cusid, ticket, restored.ToSso4());
            }
            finally
            {
                manager.UserProfileUpdateEvent -= counter;
            }
            Assert.Equal(1, updates);

            // LoginManager_UserProfileUpdateEvent and RefreshUserProfileTask build the profile again from the session.
            UserProfileData fromSession = new UserProfileData();
            fromSession.InitSso4(Win32Utils.MiscUtils.GetUserData2());
            Assert.True(fromSession.IsEqual(cached));
            UserProfileData refreshed = new UserProfileData();
            refreshed.InitSso4((await manager.RefreshMemberInfo(cusid, ticket)).Value);
            Assert.True(refreshed.IsEqual(cached));
            Assert.Equal("1", refreshed.Active);
        }

        [Fact]
        public async Task ProfileRefreshTaskRunsAtOnceAndOnlyASucceededOneReachesItsDoneStep()
        {
            // RefreshUserData queues RefreshUserProfileTask with the NetworkConnected trigger; RefreshUserProfileDone
            // (the re-login dialog when the ticket was refused) must follow a true answer, never false or an exception.
            AsyncTaskManager manager = AsyncTaskManager.GetInstance();
            var doneSteps = new List<object>();
            DoneFunction done = (p) => { lock (doneSteps) { doneSteps.Add(p); } return p; };

            var failedRan = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            int failedId = await manager.AddTask((p) => { failedRan.TrySetResult(true); return false; }, null,
                done, "failed", null, AsyncTaskManager.AsyncTaskTrigger.NetworkConnected, null, "refresh fails");
            var throwingRan = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            int throwingId = await manager.AddTask((p) => { throwingRan.TrySetResult(true); throw new InvalidOperationException("no answer"); }, null,
                done, "threw", null, AsyncTaskManager.AsyncTaskTrigger.NetworkConnected, null, "refresh throws");
            var succeeded = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            await manager.AddTask((p) => true, null,
                (p) => { succeeded.TrySetResult(p); return done(p); }, "succeeded", null, AsyncTaskManager.AsyncTaskTrigger.NetworkConnected, null, "refresh succeeds");

            Task all = Task.WhenAll(failedRan.Task, throwingRan.Task, succeeded.Task);
            Assert.Same(all, await Task.WhenAny(all, Task.Delay(5000)));
            // DoItem waits for the runs that hold the task list, so both failed runs have ended after these calls.
            await manager.DoItem(failedId);
            await manager.DoItem(throwingId);
            lock (doneSteps)
            {
                Assert.Equal(new object[] { "succeeded" }, doneSteps);
            }
        }
    }
}
