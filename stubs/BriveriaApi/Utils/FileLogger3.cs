// Stand-in for the maker's web-API library (BriveriaApi): its file logger. Each module writes to
// LocalState/log/<module>.log in the local store's folder, the plug-in's log folder that feedback zips.
namespace BriveriaApi.Utils
{
    public static class FileLogger3
    {
        public const string Module_Account = "Account";

        public static void Init()
        {
            LogWriter.Append(Module_Account, "---- log opened");
        }

        public static void Uninit()
        {
            LogWriter.Append(Module_Account, "---- log closed");
        }

        public static void WriteLog(string module, string message)
        {
            LogWriter.Append(module, message);
        }
    }

    /// <summary>Appends time-stamped lines to the log files in the store's "LocalState/log" folder; never throws.</summary>
    internal static class LogWriter
    {
        private static readonly object s_Lock = new object();

        public static void Append(string logName, string line)
        {
            try
            {
                lock (s_Lock)
                {
                    string folder = System.IO.Path.Combine(LocalStore.Folder, "LocalState", "log");
                    System.IO.Directory.CreateDirectory(folder);
                    System.IO.File.AppendAllText(System.IO.Path.Combine(folder, logName + ".log"),
                        System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line + System.Environment.NewLine);
                }
            }
            catch (System.Exception)
            {
                // a log line that cannot be written is dropped
            }
        }
    }
}
