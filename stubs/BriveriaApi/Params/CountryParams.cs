// Stand-in for the maker's web-API library (BriveriaApi): the current region and language. The region code lives
// in the local store's "settings" collection (key "RegionCode", "US" when unset); the language is the plug-in's
// language setting (key "PluginLanguageCode" of the same collection). Regions come from the basic parameters.
using System;
using System.IO;
using System.Linq;
using BriveriaApi.Utils;
using BriveriaApi.Utils.BasicParameter;
using Newtonsoft.Json.Linq;

namespace BriveriaApi.Params
{
    public class CountryParams
    {
        public class Region
        {
            internal string Code { get; set; }

            /// <summary>ISO 3166 three-letter code, e.g. "USA".</summary>
            public string ISO3CountryCode { get; set; }

            /// <summary>The region's culture, e.g. "en-US".</summary>
            public string CultureInfoName { get; set; }

            /// <summary>Language and country in four letters, e.g. "en-us".</summary>
            public string LangFour { get; set; }

            public string PluginLanguageCode { get; set; }

            /// <summary>A file URL in the store folder: the maker's policy page is not available.</summary>
            public string PremiumCarePolicyURL
            {
                get
                {
                    string folder = Path.Combine(LocalStore.Folder, "policies");
                    string path = Path.Combine(folder, "PremiumCare_" + Code + ".txt");
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(folder);
                        File.WriteAllText(path, "Premium Care policy for region " + Code + ": the local stand-in holds no policy text.");
                    }
                    return new Uri(path).AbsoluteUri;
                }
            }

            public override string ToString()
            {
                return Code;
            }

            internal static Region FromEntry(JObject entry)
            {
                return new Region
                {
                    Code = entry.Value<string>("code"),
                    ISO3CountryCode = entry.Value<string>("iso3"),
                    CultureInfoName = entry.Value<string>("culture"),
                    LangFour = entry.Value<string>("lang_four"),
                    PluginLanguageCode = entry.Value<string>("plugin_language")
                };
            }
        }

        public static class RegionCode
        {
            private const string SettingsName = "settings";
            private const string DefaultRegion = "US";

            public static event Action<Region, Region> RegionChangedEvent;

            /// <summary>The current region's two-letter code; setting it raises RegionChangedEvent.</summary>
            public static string Current
            {
                get
                {
                    string code = LocalStore.Load(SettingsName).Value<string>("RegionCode");
                    return string.IsNullOrWhiteSpace(code) ? DefaultRegion : code;
                }
                set
                {
                    Region oldRegion = CurrentRegion;
                    LocalStore.Update(SettingsName, settings => settings["RegionCode"] = value);
                    RegionChangedEvent?.Invoke(oldRegion, CurrentRegion);
                }
            }

            /// <summary>The plug-in's language code (BCP 47); the current region's culture when unset.</summary>
            public static string CurrentLanguage
            {
                get
                {
                    string language = LocalStore.Load(SettingsName).Value<string>("PluginLanguageCode");
                    return string.IsNullOrWhiteSpace(language) ? CurrentRegion.CultureInfoName : language;
                }
            }

            public static Region CurrentRegion
            {
                get
                {
                    string code = Current;
                    JObject entry = BasicParameterManager.Regions().FirstOrDefault(region =>
                        string.Equals(region.Value<string>("code"), code, StringComparison.OrdinalIgnoreCase));
                    return entry == null ? new Region { Code = code, ISO3CountryCode = string.Empty, CultureInfoName = string.Empty, LangFour = string.Empty, PluginLanguageCode = string.Empty }
                        : Region.FromEntry(entry);
                }
            }

            /// <summary>The region of a language code (BCP 47); for a language no region lists, a region that only carries the code.</summary>
            public static Region GetRegionFromCode(string code)
            {
                JObject entry = BasicParameterManager.Regions().FirstOrDefault(region =>
                    string.Equals(region.Value<string>("culture"), code, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(region.Value<string>("plugin_language"), code, StringComparison.OrdinalIgnoreCase));
                if (entry != null)
                {
                    return Region.FromEntry(entry);
                }
                return new Region { Code = string.Empty, ISO3CountryCode = string.Empty, CultureInfoName = code, LangFour = (code ?? string.Empty).ToLowerInvariant(), PluginLanguageCode = code };
            }
        }
    }
}
