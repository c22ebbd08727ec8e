// Stand-in for the maker's Windows helper library (Win32Utils): the app's local settings and data of MiscUtils.
// The settings are the local store's collection "settings" (a JSON object, one property per setting); the local
// data folder and the avatar folder that GetCurrentRegion's AccountURL points at lie in the store folder; the
// signed-in account's data is the one the sign-in stand-in (BriveriaSsoLoginManager) keeps in the store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;

namespace Win32Utils
{
    /// <summary>The addresses of the current web-service region.</summary>
    public class RegionInfo
    {
        /// <summary>The member site; the avatar of account X is served at {AccountURL}/utilities/pic.ashx while X is signed in.</summary>
        public string AccountURL { get; set; }
    }

    public static partial class MiscUtils
    {
        /// <summary>The value of a local setting (string, bool, number), or null when it is not set.</summary>
        public static object GetLocalSettingValue(string key)
        {
            JValue value = LocalStore.Load("settings")[key] as JValue;
            return value?.Value;
        }

        public static string GetLocalSettingStringValue(string key)
        {
            return GetLocalSettingValue(key)?.ToString();
        }

        public static void SetLocalSettingValue(string key, object value)
        {
            LocalStore.Update("settings", settings =>
            {
                settings[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                return true;
            });
        }

        public static void RemoveLocalSetting(string key)
        {
            LocalStore.Update("settings", settings => settings.Remove(key));
        }

        /// <summary>The app's local data folder: LocalState in the store folder.</summary>
        public static string GetLocalDataPath()
        {
            string path = Path.Combine(LocalStore.Folder, "LocalState");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>The signed-in account: CusId and Ticket (empty when nobody is signed in).</summary>
        public static JObject GetUserData()
        {
            JObject account = CurrentAccount();
            return new JObject
            {
                { "CusId", account?.Value<string>("CusId") ?? string.Empty },
                { "Ticket", account?.Value<string>("Ticket") ?? string.Empty }
            };
        }

        /// <summary>The signed-in account's profile as its SSO data (login, email, first_name, country, pic...).</summary>
        public static Dictionary<string, string> GetUserData2()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            foreach (JProperty property in CurrentAccount()?.Value<JObject>("Profile")?.Properties() ?? new JProperty[0])
            {
                data[property.Name] = property.Value.Type == JTokenType.Null ? string.Empty : property.Value.ToString();
            }
            return data;
        }

        /// <summary>The version of the host app.</summary>
        public static string GetUwpVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        }

        /// <summary>The current region's addresses; AccountURL is a file URL of the signed-in account's avatar folder in
        /// the store (avatars/&lt;CusId&gt;).</summary>
        public static RegionInfo GetCurrentRegion()
        {
            string folder = Path.Combine(LocalStore.Folder, "avatars", GetUserData().Value<string>("CusId"));
            Directory.CreateDirectory(folder);
            return new RegionInfo { AccountURL = new Uri(folder).AbsoluteUri.TrimEnd('/') };
        }

        /// <summary>The signed-in account that the sign-in stand-in keeps in the store, or null.</summary>
        private static JObject CurrentAccount()
        {
            JObject sso = LocalStore.Load("sso");
            string cusid = sso.Value<string>("Current");
            return string.IsNullOrEmpty(cusid) ? null : sso.Value<JObject>("Accounts")?.Value<JObject>(cusid);
        }
    }
}
