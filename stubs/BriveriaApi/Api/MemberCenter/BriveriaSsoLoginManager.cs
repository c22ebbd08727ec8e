// Stand-in for the maker's web-API library (BriveriaApi): the single sign-on manager. Sign-in is a plain stand-in:
// the accounts live in the local store's collection "sso" as
// { "Current": cusid, "Accounts": { cusid: { CusId, Account, Password, Ticket, TicketRegion, TicketTime, Profile: {...} } } },
// where Profile holds the member fields under the service's names (login, email, nick_name, country, pic, ...).
// Login(account, password) creates an account with that password or signs in to the stored one, whose password it
// checks, and makes it the current one. The account drop-down offers and switches to the other accounts that still
// hold a live ticket. When another account becomes the current one, the previous one leaves first (LogoutEvent,
// its ticket kept), then the new one's LoginSuccessEvent follows.
// A ticket lives 30 days from its sign-in or last renewal (TicketTime, UTC): the member service then refuses it; a
// ticket older than a day is renewed when the profile is fetched with it (RefreshMemberInfo, TicketRefreshedEvent).
// The avatar is the file avatars/<cusid>/utilities/pic.ashx of the store folder (Win32Utils' AccountURL): a new
// account gets the service's default picture there (Data/avatar_default.jpg), an upload replaces it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BriveriaApi.Params;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;

namespace BriveriaApi.Api.MemberCenter
{
    public class BriveriaSsoLoginManager
    {
        private const string CollectionName = "sso";

        private const string TicketExpiredMessage = "The ticket is not valid (expired more than 30 days, or signed out): sign in again";

        private static readonly BriveriaSsoLoginManager s_Instance = new BriveriaSsoLoginManager();

        public event EventHandler<LoginSuccessEventArg> LoginSuccessEvent;

        public event EventHandler<Exception> LoginFailEvent;

        /// <summary>Raised after a logout, with the id of the account that left (empty when none was in).</summary>
        public event EventHandler<object> LogoutEvent;

        public event EventHandler<string> TicketRefreshedEvent;

        /// <summary>Raised when the current account's profile changed, with its id.</summary>
        public event EventHandler<object> UserProfileUpdateEvent;

        private BriveriaSsoLoginManager()
        {
        }

        public static BriveriaSsoLoginManager GetInstance()
        {
            return s_Instance;
        }

        /// <summary>{ CUSID, Ticket, Ticket_Region } of the current account; an empty object when none is signed in.</summary>
        public async Task<JObject> GetCurrentLoginAccountJson()
        {
            JObject record = CurrentRecord(LocalStore.Load(CollectionName));
            JObject result = record == null ? new JObject() : new JObject
            {
                { "CUSID", record.Value<string>("CusId") },
                { "Ticket", record.Value<string>("Ticket") },
                { "Ticket_Region", record.Value<string>("TicketRegion") }
            };
            return result;
        }

        public async Task Logout()
        {
            string cusid = LocalStore.Update(CollectionName, data =>
            {
                JObject record = CurrentRecord(data);
                data["Current"] = string.Empty;
                if (record == null)
                {
                    return string.Empty;
                }
                record["Ticket"] = string.Empty;
                return record.Value<string>("CusId");
            });
            LogWriter.Append(FileLogger3.Module_Account, "SSO logout " + cusid);
            LogoutEvent?.Invoke(this, cusid);
        }

        /// <summary>The member's profile: key the account id, value the profile fields. A ticket that is not the
        /// account's current one, or older than 30 days, fails with status "Error_Ticket_Expired" (sign in again);
        /// one older than a day is replaced by a new one, announced by TicketRefreshedEvent.</summary>
        public async Task<KeyValuePair<string, Dictionary<string, string>>> RefreshMemberInfo(string cusid, string ticket)
        {
            string renewed = null;
            Dictionary<string, string> profile = LocalStore.Update(CollectionName, data =>
            {
                JObject record = RecordWithTicket(data, cusid, ticket);
                TimeSpan age = TicketAge(record);
                if (age > TimeSpan.FromDays(30))
                {
                    throw new IncorrectResponseStatusException("Error_Ticket_Expired", TicketExpiredMessage);
                }
                if (age > TimeSpan.FromDays(1))
                {
                    renewed = Guid.NewGuid().ToString("N");
                    record["Ticket"] = renewed;
                    record["TicketTime"] = DateTime.UtcNow;
                }
                return ProfileOf(record);
            });
            if (renewed != null)
            {
                LogWriter.Append(FileLogger3.Module_Account, "SSO ticket of " + cusid + " renewed");
                TicketRefreshedEvent?.Invoke(this, renewed);
            }
            return new KeyValuePair<string, Dictionary<string, string>>(cusid, profile);
        }

        /// <summary>Stores profile fields of the account; raises UserProfileUpdateEvent when they changed it.</summary>
        public void SetUserData(string cusid, string ticket, Dictionary<string, string> userData)
        {
            bool changed = LocalStore.Update(CollectionName, data =>
            {
                JObject profile = (JObject)RecordWithTicket(data, cusid, ticket)["Profile"];
                JObject before = (JObject)profile.DeepClone();
                foreach (KeyValuePair<string, string> field in userData)
                {
                    profile[field.Key] = field.Value;
                }
                return !JToken.DeepEquals(before, profile);
            });
            if (changed)
            {
                UserProfileUpdateEvent?.Invoke(this, cusid);
            }
        }

        /// <summary>Keeps the picture as the current account's avatar; the profile field "pic" gets a new name for it.
        /// A picture that is not a JPG, PNG or BMP file is refused with status "151"; when the avatar file cannot be
        /// written (in use) the answer is status "99", which the caller may try again.</summary>
        public async Task UploadSSOAccountHeadShotImg(MemoryStream stream, string country)
        {
            byte[] picture = stream.ToArray();
            if (!IsPicture(picture))
            {
                throw new IncorrectResponseStatusException("151", "151: the picture is not a JPG, PNG or BMP image");
            }
            string cusid = LocalStore.Update(CollectionName, data =>
            {
                JObject record = CurrentRecord(data);
                if (record == null)
                {
                    throw new IncorrectResponseStatusException("Error_No_Login", "No account is signed in");
                }
                string id = record.Value<string>("CusId");
                string pic = id + "_" + DateTime.Now.Ticks + ".jpg";
                string folder = Path.Combine(LocalStore.Folder, "avatars", id, "utilities");
                Directory.CreateDirectory(folder);
                try
                {
                    File.WriteAllBytes(Path.Combine(folder, "pic.ashx"), picture);
                }
                catch (IOException ex)
                {
                    throw new IncorrectResponseStatusException("99", "99: the picture could not be stored (" + ex.Message + ")");
                }
                record["Profile"]["pic"] = pic;
                return id;
            });
            LogWriter.Append(FileLogger3.Module_Account, "SSO avatar of " + cusid + " (" + country + ") stored");
            UserProfileUpdateEvent?.Invoke(this, cusid);
        }

        // ---- the sign-in stand-in's own members (the sign-in page, the account drop-down, the password dialog) ----

        /// <summary>Signs in as the account of that name (e-mail or login), creating it with the given password when the
        /// store has none; false when the account has a password and another one was given.</summary>
        public bool Login(string account, string password = "")
        {
            if (string.IsNullOrWhiteSpace(account))
            {
                LoginFailEvent?.Invoke(this, new ArgumentException("No account name given"));
                return false;
            }
            string name = account.Trim();
            string region = CountryParams.RegionCode.CurrentRegion.ISO3CountryCode;
            string previous = string.Empty;
            JObject record = LocalStore.Update(CollectionName, data =>
            {
                previous = data.Value<string>("Current");
                JObject accounts = Accounts(data);
                JObject found = accounts.Properties().Select(p => (JObject)p.Value)
                    .FirstOrDefault(a => string.Equals(a.Value<string>("Account"), name, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    string cusid = Guid.NewGuid().ToString("N");
                    found = new JObject
                    {
                        { "CusId", cusid },
                        { "Account", name },
                        { "Password", password ?? string.Empty },
                        { "Profile", new JObject
                            {
                                { "login", name },
                                { "email", name.Contains("@") ? name : string.Empty },
                                { "nick_name", name.Split('@')[0] },
                                { "country", region },
                                { "pic", string.Empty }
                            }
                        }
                    };
                    accounts[cusid] = found;
                    string folder = Path.Combine(LocalStore.Folder, "avatars", cusid, "utilities");
                    Directory.CreateDirectory(folder);
                    using (Stream picture = typeof(BriveriaSsoLoginManager).Assembly.GetManifestResourceStream("BriveriaApi.Data.avatar_default.jpg"))
                    using (FileStream file = File.Create(Path.Combine(folder, "pic.ashx")))
                    {
                        picture.CopyTo(file);
                    }
                }
                else if (!string.IsNullOrEmpty(found.Value<string>("Password")) && found.Value<string>("Password") != password)
                {
                    return null;
                }
                return SignIn(data, found, region);
            });
            if (record == null)
            {
                LoginFailEvent?.Invoke(this, new UnauthorizedAccessException("Wrong password"));
                return false;
            }
            RaiseLoginSuccess(record, previous);
            return true;
        }

        /// <summary>Makes another account of the store that still holds a live ticket the current one, as a new sign-in.</summary>
        public void SwitchAccount(string cusid)
        {
            string region = CountryParams.RegionCode.CurrentRegion.ISO3CountryCode;
            string previous = string.Empty;
            JObject record = LocalStore.Update(CollectionName, data =>
            {
                previous = data.Value<string>("Current");
                JObject found = Accounts(data)[cusid ?? string.Empty] as JObject;
                return found == null || !HasLiveTicket(found) ? null : SignIn(data, found, region);
            });
            if (record == null)
            {
                LoginFailEvent?.Invoke(this, new ArgumentException("No signed-in account " + cusid));
                return;
            }
            RaiseLoginSuccess(record, previous);
        }

        /// <summary>Signs every account of the store out (their tickets end), then raises LogoutEvent as Logout does.</summary>
        public void LogoutAll()
        {
            string cusid = LocalStore.Update(CollectionName, data =>
            {
                JObject record = CurrentRecord(data);
                data["Current"] = string.Empty;
                foreach (JProperty account in Accounts(data).Properties())
                {
                    account.Value["Ticket"] = string.Empty;
                }
                return record == null ? string.Empty : record.Value<string>("CusId");
            });
            LogWriter.Append(FileLogger3.Module_Account, "SSO logout of all accounts, current " + cusid);
            LogoutEvent?.Invoke(this, cusid);
        }

        /// <summary>The accounts of the store that hold a live ticket: { CUSID, Account, NickName, Current } each.</summary>
        public List<JObject> GetAccounts()
        {
            JObject data = LocalStore.Load(CollectionName);
            string current = data.Value<string>("Current");
            return Accounts(data).Properties().Select(p => (JObject)p.Value).Where(HasLiveTicket).Select(a => new JObject
            {
                { "CUSID", a.Value<string>("CusId") },
                { "Account", a.Value<string>("Account") },
                { "NickName", a["Profile"].Value<string>("nick_name") },
                { "Current", a.Value<string>("CusId") == current }
            }).ToList();
        }

        /// <summary>The current account's profile fields; empty when none is signed in.</summary>
        public Dictionary<string, string> GetUserData()
        {
            JObject record = CurrentRecord(LocalStore.Load(CollectionName));
            return record == null ? new Dictionary<string, string>() : ProfileOf(record);
        }

        /// <summary>Whether the password is the current account's one (an account without one has the empty password).</summary>
        public bool CheckPassword(string password)
        {
            JObject record = CurrentRecord(LocalStore.Load(CollectionName));
            return record != null && record.Value<string>("Password") == (password ?? string.Empty);
        }

        /// <summary>Sets the current account's password; false (and nothing changed) when oldPassword is not its password.</summary>
        public bool ChangePassword(string oldPassword, string newPassword)
        {
            return LocalStore.Update(CollectionName, data =>
            {
                JObject record = CurrentRecord(data);
                if (record == null || record.Value<string>("Password") != (oldPassword ?? string.Empty))
                {
                    return false;
                }
                record["Password"] = newPassword ?? string.Empty;
                return true;
            });
        }

        private static JObject SignIn(JObject data, JObject record, string region)
        {
            record["Ticket"] = Guid.NewGuid().ToString("N");
            record["TicketRegion"] = region;
            record["TicketTime"] = DateTime.UtcNow;
            data["Current"] = record.Value<string>("CusId");
            return (JObject)record.DeepClone();
        }

        // A ticket lives from its sign-in or last renewal for 30 days, until a logout clears it.
        private static bool HasLiveTicket(JObject record)
        {
            return !string.IsNullOrEmpty(record.Value<string>("Ticket")) && TicketAge(record) <= TimeSpan.FromDays(30);
        }

        private static TimeSpan TicketAge(JObject record)
        {
            return DateTime.UtcNow - (record.Value<DateTime?>("TicketTime")?.ToUniversalTime() ?? DateTime.UtcNow);
        }

        // The account that was the current one, when it is another, leaves first.
        private void RaiseLoginSuccess(JObject record, string previous)
        {
            if (!string.IsNullOrEmpty(previous) && previous != record.Value<string>("CusId"))
            {
                LogWriter.Append(FileLogger3.Module_Account, "SSO " + previous + " leaves");
                LogoutEvent?.Invoke(this, previous);
            }
            LogWriter.Append(FileLogger3.Module_Account, "SSO login " + record.Value<string>("CusId"));
            LoginSuccessEvent?.Invoke(this, new LoginSuccessEventArg
            {
                CusId = record.Value<string>("CusId"),
                Ticket = record.Value<string>("Ticket"),
                NickName = record["Profile"].Value<string>("nick_name"),
                HasPassword = !string.IsNullOrEmpty(record.Value<string>("Password"))
            });
        }

        // JPG (FF D8 FF), PNG (89 'P' 'N' 'G') or BMP ('B' 'M') by the first bytes of the file.
        private static bool IsPicture(byte[] picture)
        {
            return (picture.Length > 3 && picture[0] == 0xFF && picture[1] == 0xD8 && picture[2] == 0xFF)
                || (picture.Length > 4 && picture[0] == 0x89 && picture[1] == 0x50 && picture[2] == 0x4E && picture[3] == 0x47)
                || (picture.Length > 2 && picture[0] == 0x42 && picture[1] == 0x4D);
        }

        private static JObject Accounts(JObject data)
        {
            if (!(data["Accounts"] is JObject accounts))
            {
                accounts = new JObject();
                data["Accounts"] = accounts;
            }
            return accounts;
        }

        internal static JObject CurrentRecord(JObject data)
        {
            string cusid = data.Value<string>("Current");
            return string.IsNullOrEmpty(cusid) ? null : Accounts(data)[cusid] as JObject;
        }

        private static JObject RecordWithTicket(JObject data, string cusid, string ticket)
        {
            JObject record = Accounts(data)[cusid ?? string.Empty] as JObject;
            if (record == null || string.IsNullOrEmpty(ticket) || record.Value<string>("Ticket") != ticket)
            {
                throw new IncorrectResponseStatusException("Error_Ticket_Expired", TicketExpiredMessage);
            }
            return record;
        }

        private static Dictionary<string, string> ProfileOf(JObject record)
        {
            return ((JObject)record["Profile"]).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
        }
    }

    public class LoginSuccessEventArg : EventArgs
    {
        public string CusId { get; set; }
        public string Ticket { get; set; }
        public string NickName { get; set; }
        public bool HasPassword { get; set; }
    }

    /// <summary>The signed-in member's data.</summary>
    public class LoginData
    {
        private static readonly LoginData s_Instance = new LoginData();

        public static LoginData GetInstance()
        {
            return s_Instance;
        }

        /// <summary>The member's country (ISO 3166 three-letter code); empty when none is signed in.</summary>
        public string Country
        {
            get
            {
                string country;
                return BriveriaSsoLoginManager.GetInstance().GetUserData().TryGetValue("country", out country) && country != null ? country : string.Empty;
            }
        }
    }
}
