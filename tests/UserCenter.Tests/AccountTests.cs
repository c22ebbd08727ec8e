using System;
using System.IO;
using BriveriaApi.Api.MemberCenter;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;
using UserCenter.Utils;
using UserCenter.ViewModel;
using Xunit;

namespace UserCenter.Tests
{
    /// <summary>
    /// The account screens and the avatar dialog below their WPF pages. Only the profile edit has a
    /// part that runs without WPF: EditProfileModel derives from ViewModelBase, whose Root field is the WPF root page,
    /// and the password checks live in ChangePasswordDialogV3. Each test has its own store folder.
    /// </summary>
    [Collection("Store")]
    public class AccountTests
    {
        public AccountTests()
        {
            Environment.SetEnvironmentVariable(LocalStore.FolderVariable, Path.Combine(Path.GetTempPath(), "account-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void EditedProfileIsStoredAndTheRootReloadsItWithTheFieldsThePageDoesNotShow()
        {
            BriveriaSsoLoginManager manager = BriveriaSsoLoginManager.GetInstance();
            manager.Login("ann@mail.example");
            JObject session = Win32Utils.MiscUtils.GetUserData();

            // the profile as the root holds it after the sign-in (LoginManager_LoginSuccessEvent)
            UserProfileData profile = new UserProfileData();
            profile.InitSso4(Win32Utils.MiscUtils.GetUserData2());

            // EditProfilePageV3: the fields as edited, written into a copy of the profile, stored with SetUserData
            EditUserProfileItem item = new EditUserProfileItem(profile);
            item.NickName = "Annie";
            item.Gender = "0";
            item.Birthday = "1990/01/02";
            item.Education = "3";
            item.Profession = "2";
            item.Phone = "0912345678";
            UserProfileData edited = new UserProfileData();
            edited.InitSso4(profile.ToSso4());
            item.CopyTo(edited);

            int updates = 0;
            EventHandler<object> counter = (sender, e) => updates++;
            manager.UserProfileUpdateEvent += counter;
            try
            {
                manager.SetUserData(session.Value<string>("CusId"), session.Value<string>("Ticket"), edited.ToSso4());
            }
            finally
            {
                manager.UserProfileUpdateEvent -= counter;
            }
            Assert.Equal(1, updates);

            // LoginManager_UserProfileUpdateEvent: the profile again from the SSO data
            UserProfileData reloaded = new UserProfileData();
            reloaded.InitSso4(Win32Utils.MiscUtils.GetUserData2());
            Assert.Equal("Annie", reloaded.NickName);
            Assert.Equal("1990/01/02", reloaded.Birthdate);
            Assert.Equal("0912345678", reloaded.Mobile);
            EditUserProfileItem shown = new EditUserProfileItem(reloaded);
            Assert.Equal("0", shown.Gender);
            Assert.Equal("3", shown.Education);
            Assert.Equal("2", shown.Profession);
            Assert.Equal(profile.Login, reloaded.Login);
            Assert.Equal(profile.EMail, reloaded.EMail);
            Assert.Equal(profile.Country, reloaded.Country);
            Assert.Equal(profile.Picture, reloaded.Picture);
        }
    }
}
