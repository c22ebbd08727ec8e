/*
 * The plug-in's own helpers: the account log (every line goes to the host's account log module, tagged
 * with the caller and its line), the error-code log, the command objects sent to other plug-ins
 * ({"Command", "Version", "Parameters": [...]}, the shape ReceivePluginDataCallback reads), the first
 * code of a language list, opening a URL or file, splitting a string into pieces, and what this device
 * is: model, OS and BIOS versions and serial number through WMI, installed versions through the
 * registry. The device readers never throw: a value that cannot be read is an empty string.
 * Win32Utils has a MiscUtils of its own (local settings, region checks); a file importing both
 * namespaces names one of them in full or through an alias.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using BriveriaApi.Utils;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace UserCenter.Utils
{
    public static class MiscUtils
    {
        private const string ClassName = "MiscUtils";

        /// <summary>
        /// Where the installed programs register their display name and version, for the 64-bit and the
        /// 32-bit views alike.
        /// </summary>
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Where Windows keeps one key per installed app package, named PackageName_Version_Arch__PublisherId.
        /// </summary>
        private const string PackageRepositoryKeyPath = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";

        /// <summary>
        /// Manufacturer name that marks one of the maker's own devices.
        /// </summary>
        private const string DeviceManufacturer = "BRIVERIA";

        /// <summary>
        /// Serial numbers that board and BIOS vendors leave in place of a real one.
        /// </summary>
        private static readonly string[] PlaceholderSerialNumbers =
        {
            "to be filled by o.e.m.",
            "default string",
            "system serial number",
            "serial number",
            "not applicable",
            "none",
            "n/a",
            "0",
            "123456789"
        };

        #region Account log

        public static void WriteAccountLog(string message, [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "[I][" + FormatSource(caller, line) + "] " + message);
        }

        public static void WriteAccountDebugLog(string message, [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "[D][" + FormatSource(caller, line) + "] " + message);
        }

        /// <summary>
        /// The prefix says what was being done; the line holds the exception's type, message, inner
        /// exception and stack trace.
        /// </summary>
        public static void WriteAccountExceptionLog(Exception ex, string prefix = "", [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "[E][" + FormatSource(caller, line) + "] " + FormatException(ex, prefix));
        }

        /// <summary>
        /// Same line as WriteAccountExceptionLog; the code that is not tied to one page calls this one.
        /// </summary>
        public static void WriteExceptionLog(Exception ex, string prefix = "", [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            WriteAccountExceptionLog(ex, prefix, caller, line);
        }

        /// <summary>
        /// Logs one of the numbered errors (see ErrorCode) with what failed, in hexadecimal as ErrorCode
        /// writes them.
        /// </summary>
        public static void WriteErrorCode(int errorCode, string message)
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "[E][ErrorCode 0x" + errorCode.ToString("X") + "] " + message);
        }

        private static string FormatSource(string caller, int line)
        {
            return line >= 0 ? caller + ":" + line : caller;
        }

        private static string FormatException(Exception ex, string prefix)
        {
            string text = string.IsNullOrEmpty(prefix) ? string.Empty : prefix + ": ";
            if (ex == null)
            {
                return text + "(no exception)";
            }

            text += ex.GetType().Name + ": " + ex.Message;
            if (ex.InnerException != null)
            {
                text += " (inner " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message + ")";
            }
            return string.IsNullOrEmpty(ex.StackTrace) ? text : text + Environment.NewLine + ex.StackTrace;
        }

        #endregion Account log

        #region Plug-in commands

        /// <summary>
        /// A command without parameters: {"Command", "Version", "Parameters": []}.
        /// </summary>
        public static JObject CreateCommandObject(string command, string version)
        {
            return new JObject
            {
                { "Command", command },
                { "Version", version },
                { "Parameters", new JArray() }
            };
        }

        /// <summary>
        /// A command with one named value: "Parameters": [{argName: argValue}], e.g. the "Status": "OK"
        /// answer to QueryStopPlugin.
        /// </summary>
        public static JObject CreateCommandObject(string command, string version, string argName, string argValue)
        {
            return CreateCommandObject(command, version, new JObject { { argName, argValue } });
        }

        /// <summary>
        /// A command with one parameter object: "Parameters": [argObj], the receiver's param0.
        /// </summary>
        public static JObject CreateCommandObject(string command, string version, JObject argObj)
        {
            JObject commandObject = CreateCommandObject(command, version);
            if (argObj != null)
            {
                ((JArray)commandObject["Parameters"]).Add(argObj);
            }
            return commandObject;
        }

        #endregion Plug-in commands

        #region Strings and processes

        /// <summary>
        /// The host may send the user's languages as a list ("de-DE,en-US" or "de-DE;en-US"); the first
        /// one is the language to show. A single code comes back as it is, trimmed; null or an empty list
        /// gives an empty string, which LanguageManager turns into English.
        /// </summary>
        public static string GetFirstLanguageCode(string languageCode)
        {
            if (string.IsNullOrWhiteSpace(languageCode))
            {
                return string.Empty;
            }

            string first = languageCode.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            return first == null ? string.Empty : first.Trim();
        }

        /// <summary>
        /// Cuts the text into pieces of at most maxLength characters, in order (an address into the
        /// 50-character address lines of an order). Null or empty text gives no piece; a length below
        /// one gives the whole text as one piece.
        /// </summary>
        public static IEnumerable<string> SplitStrByLength(this string str, int maxLength)
        {
            if (string.IsNullOrEmpty(str))
            {
                yield break;
            }

            if (maxLength < 1)
            {
                yield return str;
                yield break;
            }

            for (int index = 0; index < str.Length; index += maxLength)
            {
                yield return str.Substring(index, Math.Min(maxLength, str.Length - index));
            }
        }

        /// <summary>
        /// Opens a URL (in the default browser, or the store for an ms-windows-store: link) or a file
        /// through the shell. Nothing to open, or a failure to open, is logged and ignored.
        /// </summary>
        public static void StartProcess(object target)
        {
            string path = target == null ? string.Empty : target.ToString().Trim();
            if (string.IsNullOrEmpty(path))
            {
                WriteAccountLog("Nothing to start", ClassName + ".StartProcess");
                return;
            }

            try
            {
                WriteAccountDebugLog("Start " + path, ClassName + ".StartProcess");
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                WriteAccountExceptionLog(ex, "Start " + path, ClassName + ".StartProcess");
            }
        }

        #endregion Strings and processes

        #region Device information

        /// <summary>
        /// The computer's model name (Win32_ComputerSystem.Model).
        /// </summary>
        public static string GetModel()
        {
            return QueryWmiValue("Win32_ComputerSystem", "Model");
        }

        /// <summary>
        /// The Windows version, e.g. 10.0.22631 (Win32_OperatingSystem.Version).
        /// </summary>
        public static string GetWinVersion()
        {
            return QueryWmiValue("Win32_OperatingSystem", "Version");
        }

        /// <summary>
        /// The BIOS version (Win32_BIOS.SMBIOSBIOSVersion).
        /// </summary>
        public static string GetBiosVersion()
        {
            return QueryWmiValue("Win32_BIOS", "SMBIOSBIOSVersion");
        }

        /// <summary>
        /// True when the computer's manufacturer is the maker itself (Win32_ComputerSystem.Manufacturer).
        /// </summary>
        public static bool IsASUSDevice()
        {
            string manufacturer = QueryWmiValue("Win32_ComputerSystem", "Manufacturer");
            return manufacturer.IndexOf(DeviceManufacturer, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The device's serial number as read: the board's (Win32_BaseBoard) when the host reports a
        /// motherboard device status, else the BIOS's (Win32_BIOS). isInvalidSn tells that what was read is
        /// empty, a vendor placeholder or not made of letters and digits alone; the caller decides what to
        /// keep of it.
        /// </summary>
        public static string GetLocalSn(string deviceStatus, out bool isInvalidSn)
        {
            string sn = ReadLocalSn(deviceStatus == UserCenterPluginModel.DEVICE_STATUS_MB);
            isInvalidSn = IsInvalidSn(sn);
            return sn;
        }

        /// <summary>
        /// The device's serial number (the board's for a motherboard device), or an empty string when what
        /// was read is no valid serial number.
        /// </summary>
        public static string GetLocalSn(bool isMotherboard)
        {
            string sn = ReadLocalSn(isMotherboard);
            return IsInvalidSn(sn) ? string.Empty : sn;
        }

        /// <summary>
        /// The version of the maker's system control interface, which only the maker's devices carry: an
        /// empty string on any other device or when it is not installed.
        /// </summary>
        public static string GetASCIVersionByRegistry(string deviceStatus)
        {
            if (deviceStatus != UserCenterPluginModel.DEVICE_STATUS_ASUS_NEW &&
                deviceStatus != UserCenterPluginModel.DEVICE_STATUS_ASUS_OLD &&
                deviceStatus != UserCenterPluginModel.DEVICE_STATUS_MB &&
                deviceStatus != UserCenterPluginModel.DEVICE_STATUE_0100)
            {
                return string.Empty;
            }
            return GetInstalledProgramVersion("System Control Interface");
        }

        /// <summary>
        /// The version of the installed ProArt app package, or an empty string.
        /// </summary>
        public static string GetProArtUwpVersion()
        {
            return GetInstalledPackageVersion("ProArt");
        }

        /// <summary>
        /// The version of the installed ProArt service program, or an empty string.
        /// </summary>
        public static string GetProArtServiceVersion()
        {
            return GetInstalledProgramVersion("ProArt", "Service");
        }

        /// <summary>
        /// The version of the installed control panel toolkit, or an empty string.
        /// </summary>
        public static string GetControlPanelToolkitVersion()
        {
            return GetInstalledProgramVersion("Control Panel", "Toolkit");
        }

        private static string ReadLocalSn(bool isMotherboard)
        {
            return isMotherboard ? QueryWmiValue("Win32_BaseBoard", "SerialNumber") : QueryWmiValue("Win32_BIOS", "SerialNumber");
        }

        private static bool IsInvalidSn(string sn)
        {
            if (string.IsNullOrWhiteSpace(sn))
            {
                return true;
            }
            if (PlaceholderSerialNumbers.Contains(sn.Trim().ToLowerInvariant()))
            {
                return true;
            }
            return !sn.All(char.IsLetterOrDigit);
        }

        /// <summary>
        /// The first non-empty value of a property over the instances of a WMI class, trimmed; an empty
        /// string when there is none or WMI cannot be asked.
        /// </summary>
        private static string QueryWmiValue(string wmiClass, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementBaseObject item in results)
                    {
                        using (item)
                        {
                            object value = item[property];
                            if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                            {
                                return value.ToString().Trim();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteAccountExceptionLog(ex, wmiClass + "." + property, ClassName + ".QueryWmiValue");
            }
            return string.Empty;
        }

        /// <summary>
        /// DisplayVersion of the first installed program whose DisplayName holds every given part (case
        /// ignored), looked for in the machine's 64-bit and 32-bit uninstall lists.
        /// </summary>
        private static string GetInstalledProgramVersion(params string[] nameParts)
        {
            try
            {
                foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (RegistryKey uninstallKey = baseKey.OpenSubKey(UninstallKeyPath))
                    {
                        if (uninstallKey == null)
                        {
                            continue;
                        }

                        foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                        {
                            using (RegistryKey programKey = uninstallKey.OpenSubKey(subKeyName))
                            {
                                string displayName = programKey == null ? null : programKey.GetValue("DisplayName") as string;
                                if (displayName != null && nameParts.All(part => displayName.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0))
                                {
                                    string version = programKey.GetValue("DisplayVersion") as string;
                                    if (!string.IsNullOrWhiteSpace(version))
                                    {
                                        return version.Trim();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteAccountExceptionLog(ex, string.Join(" ", nameParts), ClassName + ".GetInstalledProgramVersion");
            }
            return string.Empty;
        }

        /// <summary>
        /// Version of the current user's first installed app package whose name holds namePart (case
        /// ignored), read from the package key's name (Name_Version_Arch__PublisherId).
        /// </summary>
        private static string GetInstalledPackageVersion(string namePart)
        {
            try
            {
                using (RegistryKey packagesKey = Registry.CurrentUser.OpenSubKey(PackageRepositoryKeyPath))
                {
                    if (packagesKey != null)
                    {
                        foreach (string packageFullName in packagesKey.GetSubKeyNames())
                        {
                            string[] fields = packageFullName.Split('_');
                            if (fields.Length > 1 && fields[0].IndexOf(namePart, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return fields[1];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteAccountExceptionLog(ex, namePart, ClassName + ".GetInstalledPackageVersion");
            }
            return string.Empty;
        }

        #endregion Device information
    }
}
