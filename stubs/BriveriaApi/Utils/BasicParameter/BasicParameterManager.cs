// Stand-in for the maker's web-API library (BriveriaApi): the basic parameter lists its services hand out
// (countries, education levels, professions). They answer from the local store's collection "basic_parameters",
// and while the store has none, from the list shipped with this library (Data/basic_parameters.json).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BriveriaApi.Utils.BasicParameter
{
    public class BasicParameterManager
    {
        private const string DefaultLanguage = "en-us";

        private static readonly BasicParameterManager s_Instance = new BasicParameterManager();

        /// <summary>Raised with (isCN, list) when a country list changes; the lists here are fixed.</summary>
        public event Action<bool, List<CountryCodeItem>> RegionListChangedHandler;

        private BasicParameterManager()
        {
        }

        public static BasicParameterManager GetInstance()
        {
            return s_Instance;
        }

        /// <summary>The countries of one service: the China one (isCN) or the worldwide one.</summary>
        public List<CountryCodeItem> GetCountryCodeList(bool isCN)
        {
            return Regions().Where(region => region.Value<bool>("cn") == isCN).Select(ToCountryCodeItem).ToList();
        }

        public List<CountryCodeItem> GetFullCountryCodeList()
        {
            return Regions().Select(ToCountryCodeItem).ToList();
        }

        /// <summary>Education levels in a language (a four-letter code such as "en-us"); English when the language has none.</summary>
        public List<EducationItem> GetEducationList(string langCode)
        {
            return ListFor("education", langCode).Select(item => new EducationItem
            {
                sort = item.Value<int>("sort"),
                school = item.Value<string>("school")
            }).ToList();
        }

        public List<ProfessionItem> GetProfessionList(string langCode)
        {
            return ListFor("profession", langCode).Select(item => new ProfessionItem
            {
                p_id = item.Value<int>("p_id"),
                profession = item.Value<string>("profession")
            }).ToList();
        }

        /// <summary>The country name of an ISO 3166 three-letter code; empty when unknown.</summary>
        public string GetRegionNameFromLang3(string lang3)
        {
            JObject region = Regions().FirstOrDefault(item => string.Equals(item.Value<string>("iso3"), lang3, StringComparison.OrdinalIgnoreCase));
            return region == null ? string.Empty : region.Value<string>("country");
        }

        internal static IEnumerable<JObject> Regions()
        {
            return Data()["regions"].Children<JObject>();
        }

        private static IEnumerable<JObject> ListFor(string listName, string langCode)
        {
            JObject lists = (JObject)Data()[listName];
            JToken list = lists[(langCode ?? string.Empty).ToLowerInvariant()] ?? lists[DefaultLanguage];
            return list.Children<JObject>();
        }

        private static JObject Data()
        {
            JObject data = LocalStore.Load("basic_parameters");
            return data.HasValues ? data : LocalStore.ReadShipped("basic_parameters");
        }

        private static CountryCodeItem ToCountryCodeItem(JObject region)
        {
            return new CountryCodeItem
            {
                country = region.Value<string>("country"),
                country_local = region.Value<string>("country_local"),
                countryabbr = region.Value<string>("iso3")
            };
        }
    }

    /// <summary>A country: countryabbr is its ISO 3166 three-letter code.</summary>
    public class CountryCodeItem
    {
        public string country { get; set; }
        public string country_local { get; set; }
        public string countryabbr { get; set; }
    }

    public class EducationItem
    {
        public int sort { get; set; }
        public string school { get; set; }
    }

    public class ProfessionItem
    {
        public int p_id { get; set; }
        public string profession { get; set; }
    }
}
