// Stand-in for the maker's Windows helper library (Win32Utils): the app-installed check of MiscUtils. It asks
// Windows, as the real helper does: an app package is installed when the current user's package repository
// lists its package family; where there is no such registry (not Windows), no app is installed.
using System;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Win32Utils
{
    public static partial class MiscUtils
    {
        private const string PackageFamiliesKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Families\";

        /// <summary>Whether the app with this package family name (PFN) is installed; its launch protocol is not needed for that.</summary>
        public static async Task<bool> CheckAppInstalled(string pfn, string protocol)
        {
            if (string.IsNullOrWhiteSpace(pfn))
            {
                return false;
            }
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PackageFamiliesKey + pfn.Trim()))
                {
                    return key != null && key.SubKeyCount > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
