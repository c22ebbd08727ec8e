/*
 * Holds a customer's profile as 29 string fields and converts it between a JSON object keyed by
 * the field names and a string dictionary with lower-case keys such as first_name, which InitSso4
 * reads and ToSso4 writes. InitSso4 and ToSso4 use the same key for each field, so feeding
 * ToSso4's output back into InitSso4 restores every string field. IsEqual compares two profiles
 * through their ToJObject output. MemberIdentity is a bare record kept in a list on the profile.
 * UserProfileExtraData is a separate holder for a password flag, a region name and arbitrary keyed
 * values.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using UserCenter.Utils;

namespace UserCenter.Utils
{
    /// <summary>
    /// 客户个人档案资料，区分于Asus.Api.Sso负责的登录授权信息
    /// </summary>
    public class UserProfileData
    {
        /// <summary>
        /// Every field starts as an empty string rather than null, so a profile that has not been
        /// filled still serializes to all-empty values. ToJObject and ToSso4 list the fields in the
        /// same order as this declaration. A field added here must be added to InitSso4, ToJObject
        /// and ToSso4, or it will not be read, written or compared.
        /// </summary>
        public String Login = String.Empty,
        EMail = String.Empty,
        FirstName = String.Empty,
        LastName = String.Empty,
        NickName = String.Empty,
        Title = String.Empty,
        Birthdate = String.Empty,
        Address1 = String.Empty,
        Address2 = String.Empty,
        City = String.Empty,
        State = String.Empty,
        Zipcode = String.Empty,
        Country = String.Empty,
        HomeVoice = String.Empty,
        Type = String.Empty,
        Mobile = String.Empty,
        C01 = String.Empty,
        SsoFlag = String.Empty,
        Picture = String.Empty,
        ExperienceValue = String.Empty,
        CashValue = String.Empty,
        Active = String.Empty,
        MemberCardNo = String.Empty,
        MemberLevels = String.Empty,
        Points = String.Empty,
        MemberCardExpiredTime = String.Empty,
        isEmployee = String.Empty, 
        Professional = String.Empty,
        Education = String.Empty;

        /// <summary>
        /// No method in this class reads or writes this list. Neither ToJObject nor ToSso4 includes
        /// it, so IsEqual ignores it.
        /// </summary>
        public List<MemberIdentity> MemberIdentities = new List<MemberIdentity>();

        public void Init(JObject jo)
        {
        }

        /// <summary>
        /// The JSON property names are exactly the field names, including the lower-case
        /// isEmployee. The result is a fresh object on each call.
        /// </summary>
        public JObject ToJObject()
        {
            var jo = new JObject();
            jo.Add("Login", Login);
            jo.Add("EMail", EMail);
            jo.Add("FirstName", FirstName);
            jo.Add("LastName", LastName);
            jo.Add("NickName", NickName);
            jo.Add("Title", Title);
            jo.Add("Birthdate", Birthdate);
            jo.Add("Address1", Address1);
            jo.Add("Address2", Address2);
            jo.Add("City", City);
            jo.Add("State", State);
            jo.Add("Zipcode", Zipcode);
            jo.Add("Country", Country);
            jo.Add("HomeVoice", HomeVoice);
            jo.Add("Type", Type);
            jo.Add("Mobile", Mobile);
            jo.Add("C01", C01);
            jo.Add("SsoFlag", SsoFlag);
            jo.Add("Picture", Picture);
            jo.Add("ExperienceValue", ExperienceValue);
            jo.Add("CashValue", CashValue);
            jo.Add("Active", Active);
            jo.Add("MemberCardNo", MemberCardNo);
            jo.Add("MemberLevels", MemberLevels);
            jo.Add("Points", Points);
            jo.Add("MemberCardExpiredTime", MemberCardExpiredTime);
            jo.Add("isEmployee", isEmployee);
            jo.Add("Professional", Professional);
            jo.Add("Education", Education);

            return jo;
        }

        /// <summary>
        /// 从sso4的userdata构建UserProfileData对象
        /// </summary>
        /// <param name="keyValuePairs"></param>
        public void InitSso4(Dictionary<string, string> keyValuePairs)
        {
            // Each key is tested before it is read, so a missing key does not throw. It leaves
            // that field at its current value, either empty or whatever an earlier call set. For
            // example, a dictionary holding only email and city changes just EMail and City.
            // Lookups use the passed dictionary's own comparer, so with the default comparer
            // "Email" would not match "email".
            if (keyValuePairs.ContainsKey("login"))
            {
                Login = keyValuePairs["login"];
            }
            if (keyValuePairs.ContainsKey("email"))
            {
                EMail = keyValuePairs["email"];
            }
            if (keyValuePairs.ContainsKey("first_name"))
            {
                FirstName = keyValuePairs["first_name"];
            }
            if (keyValuePairs.ContainsKey("last_name"))
            {
                LastName = keyValuePairs["last_name"];
            }
            if (keyValuePairs.ContainsKey("nick_name"))
            {
                NickName = keyValuePairs["nick_name"];
            }
            if (keyValuePairs.ContainsKey("title"))
            {
                Title = keyValuePairs["title"];
            }
            if (keyValuePairs.ContainsKey("birthdate"))
            {
                Birthdate = keyValuePairs["birthdate"];
            }
            if (keyValuePairs.ContainsKey("addr1"))
            {
                Address1 = keyValuePairs["addr1"];
            }
            if (keyValuePairs.ContainsKey("addr2"))
            {
                Address2 = keyValuePairs["addr2"];
            }
            if (keyValuePairs.ContainsKey("city"))
            {
                City = keyValuePairs["city"];
            }
            if (keyValuePairs.ContainsKey("state"))
            {
                State = keyValuePairs["state"];
            }
            if (keyValuePairs.ContainsKey("zipcode"))
            {
                Zipcode = keyValuePairs["zipcode"];
            }
            if (keyValuePairs.ContainsKey("country"))
            {
                Country = keyValuePairs["country"];
            }
            if (keyValuePairs.ContainsKey("home_voice"))
            {
                HomeVoice = keyValuePairs["home_voice"];
            }
            if (keyValuePairs.ContainsKey("type"))
            {
                Type = keyValuePairs["type"];
            }
            if (keyValuePairs.ContainsKey("mobile"))
            {
                Mobile = keyValuePairs["mobile"];
            }
            if (keyValuePairs.ContainsKey("c_01"))
            {
                C01 = keyValuePairs["c_01"];
            }
            if (keyValuePairs.ContainsKey("sso_flag"))
            {
                SsoFlag = keyValuePairs["sso_flag"];
            }
            if (keyValuePairs.ContainsKey("pic"))
            {
                Picture = keyValuePairs["pic"];
            }
            if (keyValuePairs.ContainsKey("experience_value"))
            {
                ExperienceValue = keyValuePairs["experience_value"];
            }
            if (keyValuePairs.ContainsKey("cash_value"))
            {
                CashValue = keyValuePairs["cash_value"];
            }
            if (keyValuePairs.ContainsKey("active"))
            {
                Active = keyValuePairs["active"];
            }
            // From here the dictionary keys differ from the field names: mcode feeds MemberCardNo,
            // levels feeds MemberLevels and expiredTime feeds MemberCardExpiredTime. ToSso4 must
            // use the same spellings for the round trip to hold.
            if (keyValuePairs.ContainsKey("mcode"))
            {
                MemberCardNo = keyValuePairs["mcode"];
            }
            if (keyValuePairs.ContainsKey("levels"))
            {
                MemberLevels = keyValuePairs["levels"];
            }
            if (keyValuePairs.ContainsKey("points"))
            {
                Points = keyValuePairs["points"];
            }
            if (keyValuePairs.ContainsKey("expiredTime"))
            {
                MemberCardExpiredTime = keyValuePairs["expiredTime"];
            }
            // This key and expiredTime are camelCase, unlike the other keys, and must be matched
            // exactly.
            if (keyValuePairs.ContainsKey("isEmployee"))
            {
                isEmployee = keyValuePairs["isEmployee"];
            }
            if (keyValuePairs.ContainsKey("professional"))
            {
                Professional = keyValuePairs["professional"];
            }
            if (keyValuePairs.ContainsKey("education"))
            {
                Education = keyValuePairs["education"];
            }
        }

        public bool IsEqual(UserProfileData other)
        {
            // A null argument gives false. Otherwise both profiles are turned into JSON and
            // compared value by value, so two distinct instances with identical strings are equal.
            // Differences in MemberIdentities are not seen.
            return other != null && JToken.DeepEquals(ToJObject(), other.ToJObject());
        }

        /// <summary>
        /// 构建userdata对象
        /// </summary>
        public Dictionary<string, string> ToSso4()
        {
            // Dictionary.Add throws on a repeated key, so each key below must stay unique. The
            // result always holds all 29 entries, including empty ones, because no field is
            // skipped.
            var jo = new Dictionary<string, string>();

            jo.Add("login", Login);
            jo.Add("email", EMail);
            jo.Add("first_name", FirstName);
            jo.Add("last_name", LastName);
            jo.Add("nick_name", NickName);
            jo.Add("title", Title);
            jo.Add("birthdate", Birthdate);
            jo.Add("addr1", Address1);
            jo.Add("addr2", Address2);
            jo.Add("city", City);
            jo.Add("state", State);
            jo.Add("zipcode", Zipcode);
            jo.Add("country", Country);
            jo.Add("home_voice", HomeVoice);
            jo.Add("type", Type);
            jo.Add("mobile", Mobile);
            jo.Add("c_01", C01);
            jo.Add("sso_flag", SsoFlag);
            jo.Add("pic", Picture);
            jo.Add("experience_value", ExperienceValue);
            jo.Add("cash_value", CashValue);
            jo.Add("active", Active);
            jo.Add("mcode", MemberCardNo);
            jo.Add("levels", MemberLevels);
            jo.Add("points", Points);
            jo.Add("expiredTime", MemberCardExpiredTime);
            jo.Add("isEmployee", isEmployee);
            jo.Add("professional", Professional);
            jo.Add("education", Education);
            return jo;
        }
    }

    /// <summary>
    /// A plain record of three strings. All three are null until assigned, since they have no
    /// initializers.
    /// </summary>
    public class MemberIdentity
    {
        public string Id;
        public string StartDate;
        public string Uid;
    }

    /// <summary>
    /// 获取额外的UserProfile数据，用于操作其它数据，以使用于后续升级兼容
    /// </summary>
    public class UserProfileExtraData
    {
        public Boolean HasPassword = false; // 是否有资格修改密码

        public string RegionFullName = string.Empty;

        /// <summary>
        /// Holds values with no dedicated field. It is reached only through GetValue and SetValue.
        /// </summary>
        private Dictionary<String, object> OtherData = new Dictionary<string, object>();

        /// <summary>
        /// 获得某个键名下的额外数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public object GetValue(string key)
        {
            // Returns null both for an absent key and for a key stored with a null value. Callers
            // cannot tell the two apart from the result.
            if (!OtherData.ContainsKey(key))
            {
                return null;
            }

            return OtherData[key];
        }

        /// <summary>
        /// 设置某个键名下的额外数据，并返回之前的数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public object SetValue(string key, object value)
        {
            // Reads the old value before overwriting, so the caller gets what was replaced. For
            // example, SetValue("a", 1) then SetValue("a", 2) returns null and then 1.
            object returnValue = (OtherData.ContainsKey(key)) ? OtherData[key] : null;
            // Indexer assignment adds a new key or replaces an existing one, so SetValue never
            // throws for a duplicate key.
            OtherData[key] = value;
            return returnValue;
        }


    }



}
