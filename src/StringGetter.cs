/*
 * Looks up localized strings by key in the assembly's embedded Strings resource. The
 * ResourceManager is created on first use and cached in a static field. Each call logs its entry
 * and a return code, 0 on success and 1 on failure, and any exception yields an empty string.
 */
using System;
using System.Resources;
using System.Text;

namespace UserCenter
{
    public class StringGetter
    {        
        private static ResourceManager m_ResourceManager = null;

        static string className = "URLGetter";

        public static string GetString(string uid)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInAndOut(className, BriveriaApi.InAndOut.In, "GetString");

            try
            {
                if(m_ResourceManager == null)
                {
                    // The resources are read from the assembly that contains this code, not from
                    // the caller's assembly.
                    System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                    m_ResourceManager = new System.Resources.ResourceManager("UserCenter.Strings.Strings", myAssembly);
                }

                if(m_ResourceManager != null)
                {
                    BriveriaApi.MetroEventSource.Log.FunctionReturn(className, 0, "GetString");
                    // ResourceManager.GetString returns null for an unknown key, so callers can
                    // get null here rather than an empty string.
                    return m_ResourceManager.GetString(uid);
                }
                else
                {
                    BriveriaApi.MetroEventSource.Log.FunctionReturn(className, 1, "GetString");
                    return "";
                }
            }
            catch(Exception ex)
            {
                BriveriaApi.MetroEventSource.Log.FunctionException(className, ex.Message, ex.StackTrace, "GetString");
                BriveriaApi.MetroEventSource.Log.FunctionReturn(className, 1, "GetString");
                return string.Empty;
            }
        }
    }
}
