// Stand-in for the maker's Windows helper library (Win32Utils): the region checks of MiscUtils. The Is* checks read
// the current region, the one BriveriaApi's CountryParams.RegionCode.Current keeps in the local store; the *ForPP
// checks (privacy-policy age rules) test a location code (ISO 3166 two letters) or a region code given to them.
using System;
using System.Linq;
using BriveriaApi.Params;

namespace Win32Utils
{
    public static partial class MiscUtils
    {
        // The EU and EEA countries and the United Kingdom (region code "uk", location code "GB"): the EU's privacy age rule.
        private static readonly string[] EuCodes =
        {
            "at", "be", "bg", "hr", "cy", "cz", "dk", "ee", "fi", "fr", "de", "gr", "hu", "ie", "it", "lv", "lt", "lu",
            "mt", "nl", "pl", "pt", "ro", "sk", "si", "es", "se", "is", "li", "no", "uk", "gb"
        };

        public static bool IsCN() => CurrentRegionIs("cn");

        public static bool IsKorea() => CurrentRegionIs("kr");

        public static bool IsSouthAfrica() => CurrentRegionIs("za");

        public static bool IsUSA() => CurrentRegionIs("us");

        public static bool IsCanada() => CurrentRegionIs("ca");

        public static bool LocationIsEUForPP(string location) => CodeIs(location, EuCodes);

        public static bool LocationIsBrazilForPP(string location) => CodeIs(location, "br");

        public static bool LocationIsThailandForPP(string location) => CodeIs(location, "th");

        public static bool LocationIsCNForPP(string location) => CodeIs(location, "cn");

        public static bool LocationIsKoreaForPP(string location) => CodeIs(location, "kr");

        public static bool LocationIsSouthAfricaForPP(string location) => CodeIs(location, "za");

        public static bool RegionCodeIsEUForPP(string regionCode) => CodeIs(regionCode, EuCodes);

        public static bool RegionCodeIsBrazilForPP(string regionCode) => CodeIs(regionCode, "br");

        public static bool RegionCodeIsThailandForPP(string regionCode) => CodeIs(regionCode, "th");

        private static bool CurrentRegionIs(string code) => CodeIs(CountryParams.RegionCode.Current, code);

        private static bool CodeIs(string value, params string[] codes)
        {
            return !string.IsNullOrWhiteSpace(value) && codes.Contains(value.Trim(), StringComparer.OrdinalIgnoreCase);
        }
    }
}
