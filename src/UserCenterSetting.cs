/*
 * Persists the user profile and the registered-device list as JSON strings in the application
 * settings, under the Profile and Devices keys. Readers parse the stored string. If the value is
 * missing or unparsable, they store a default object and return it, so the next read parses.
 * Writers serialize the given object into the setting. Each method logs its entry and exit, and
 * exceptions inside the try blocks are logged, not thrown.
 */
using BriveriaApi;
using Newtonsoft.Json.Linq;
using System;
using UserCenter.Properties;

namespace UserCenter
{
    public class UserCenterSetting
    {
        private const string ClassName = "UserCenterSetting";
        const string PROPERTY_PROFILE = "Profile";
        const string PROPERTY_DEVICES = "Devices";

        /// <summary>
        /// Get userdata
        /// </summary>
        public static JObject GetUserData()
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(GetUserData));
            // The default returned when the stored profile can't be parsed: an object whose
            // Account is empty.
            JObject jsonObject = new JObject();
            jsonObject.Add("Account", string.Empty);
            try
            {
                // "as String" yields null for a non-string value, and JObject.Parse then throws,
                // so control reaches the fallback below.
                jsonObject = JObject.Parse(UserCenter.Properties.UserCenter.Default[PROPERTY_PROFILE] as String);
            }
            catch (Exception e)
            {
                MetroEventSource.Log.FunctionException(ClassName, e.Message, e.StackTrace, nameof(GetUserData));
                // Replaces the bad value with the default. This write sits outside the try, so an
                // exception from it reaches the caller.
                UserCenter.Properties.UserCenter.Default[PROPERTY_PROFILE] = jsonObject.ToString();
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(GetUserData));
            return jsonObject;
        }

        /// <summary>
        /// Set userdata
        /// </summary>
        /// <param name="jsonObject"></param>
        public static void SetUserData(JObject jsonObject)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(SetUserData));
            try
            {
                // A null argument throws here and is only logged, leaving the stored profile
                // unchanged.
                UserCenter.Properties.UserCenter.Default[PROPERTY_PROFILE] = jsonObject.ToString();
            }
            catch (Exception e)
            {
                MetroEventSource.Log.FunctionException(ClassName, e.Message, e.StackTrace, nameof(SetUserData));
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(SetUserData));
        }

        public static JObject GetRegisteredDevices()
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(GetRegisteredDevices));
            JObject jsonObject = new JObject();
            // The default device object has Count as an empty string, not zero.
            jsonObject.Add("Count", string.Empty);
            try
            {
                // A missing Devices setting or malformed JSON both land in the catch and store the
                // default.
                jsonObject = JObject.Parse(UserCenter.Properties.UserCenter.Default[PROPERTY_DEVICES] as String);
            }
            catch (Exception e)
            {
                MetroEventSource.Log.FunctionException(ClassName, e.Message, e.StackTrace, nameof(GetRegisteredDevices));
                UserCenter.Properties.UserCenter.Default[PROPERTY_DEVICES] = jsonObject.ToString();
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(GetRegisteredDevices));
            return jsonObject;
        }

        public static void SetRegisteredDevices(JObject jsonObject)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(SetRegisteredDevices));
            try
            {
                // Overwrites the whole stored device list; nothing is merged with the previous
                // value.
                UserCenter.Properties.UserCenter.Default[PROPERTY_DEVICES] = jsonObject.ToString();
            }
            catch (Exception e)
            {
                MetroEventSource.Log.FunctionException(ClassName, e.Message, e.StackTrace, nameof(SetRegisteredDevices));
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(SetRegisteredDevices));
        }
    }
}
