// Stand-in for the maker's web-API library (BriveriaApi): its trace of function entries, exits and exceptions.
// Each call writes one line to LocalState/log/MetroEventSource.log in the local store's folder.
using BriveriaApi.Utils;

namespace BriveriaApi
{
    public enum InAndOut
    {
        In,
        Out,
        IN = In,
        InOnly
    }

    public sealed class MetroEventSource
    {
        private const string LogName = "MetroEventSource";

        public static MetroEventSource Log { get; } = new MetroEventSource();

        private MetroEventSource()
        {
        }

        public void FunctionInAndOut(string className, InAndOut inAndOut, string functionName)
        {
            LogWriter.Append(LogName, className + "." + functionName + " " + inAndOut);
        }

        public void FunctionReturn(string className, int result, string functionName)
        {
            LogWriter.Append(LogName, className + "." + functionName + " returns " + result);
        }

        public void FunctionException(string className, string message, string stackTrace, string functionName)
        {
            LogWriter.Append(LogName, className + "." + functionName + " exception: " + message + " " + stackTrace);
        }

        public void FunctionInner(string className, string message, string functionName)
        {
            LogWriter.Append(LogName, className + "." + functionName + ": " + message);
        }
    }
}
