// Stand-in for the maker's Windows helper library (Win32Utils): the feedback services of ApiUtils (post a case,
// upload its log file), answered from the local store: the cases are the collection "feedback", each under the new
// CaseID it was given; the uploaded files lie in the store folder under feedback/<CaseID>/ (a file the folder cannot
// take is the service's passing failure, status EXCEPTION_ERROR).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BriveriaApi;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;

namespace Win32Utils
{
    public static partial class ApiUtils
    {
        /// <summary>Records a feedback case and answers its new CaseID.</summary>
        public static async Task<JObject> PostFeedbackInformation(JObject information)
        {
            if (string.IsNullOrWhiteSpace(information.Value<string>("CaseType")))
            {
                throw new IncorrectResponseStatusException("INVALID_CASE", "Feedback without a case type");
            }
            string caseId = LocalStore.Update("feedback", feedback =>
            {
                JObject cases = feedback.Value<JObject>("cases") ?? new JObject();
                string id = "FB" + (cases.Count + 1).ToString("D8", CultureInfo.InvariantCulture);
                JObject stored = (JObject)information.DeepClone();
                stored["CaseID"] = id;
                stored["Received"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                stored["Files"] = new JArray();
                cases[id] = stored;
                feedback["cases"] = cases;
                return id;
            });
            return new JObject { { "CaseID", caseId } };
        }

        /// <summary>Stores the log file of a case; the case must exist, expect a log and have the size it announced.</summary>
        public static async Task FeedbackHubUploadLogData(string caseId, byte[] data, string fileName)
        {
            LocalStore.Update("feedback", feedback =>
            {
                JObject stored = (feedback.Value<JObject>("cases") ?? new JObject()).Value<JObject>(caseId ?? string.Empty);
                if (stored == null)
                {
                    throw new IncorrectResponseStatusException("CASE_NOT_FOUND", "No feedback case " + caseId);
                }
                if (!stored.Value<bool>("HasLogFile") || data == null || data.LongLength != stored.Value<long>("LogSize"))
                {
                    throw new IncorrectResponseStatusException("INVALID_FILE", "The log file does not match feedback case " + caseId);
                }
                string folder = Path.Combine(LocalStore.Folder, "feedback", caseId);
                string name = Path.GetFileName(fileName ?? string.Empty);
                if (string.IsNullOrEmpty(name))
                {
                    name = "log.zip";
                }
                try
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(Path.Combine(folder, name), data);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // the service's own failure: the caller may try again
                    throw new IncorrectResponseStatusException("EXCEPTION_ERROR", "The log file of feedback case " + caseId + " could not be stored: " + ex.Message);
                }
                JArray files = stored.Value<JArray>("Files") ?? new JArray();
                if (!files.Values<string>().Contains("feedback/" + caseId + "/" + name))
                {
                    files.Add("feedback/" + caseId + "/" + name);
                }
                stored["Files"] = files;
                return true;
            });
        }
    }
}
