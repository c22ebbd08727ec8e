/*
 * Collects user feedback, optionally with a zipped bundle of local log files, and sends it through
 * ApiUtils in two steps: post the information, then upload the log. CreateFeedback builds a
 * FeedbackObject, zips and hashes the logs when HasLogFile is set, and stores the object under a
 * new id in the shared m_FeedbackTask dictionary. StartFeedback later takes that entry out on a
 * worker task and runs ProcessFeedbackObject, which moves it through the FeedbackStage values. A
 * failed entry is put back with its stage kept, so StartFeedback or StartAllFeedbackHub resumes it
 * where it stopped. Callers follow progress through the public handler delegates, and the static
 * report code helpers touch no instance state.
 */
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Win32Utils;
using Newtonsoft.Json;
using System.IO.Compression;

namespace UserCenter.Utils
{
    public class FeedbackHubManager
    {
        #region nestedClass
        /// <summary>
        /// Fields are sent as the JSON body of the feedback post. FeedbackObject keeps this same
        /// instance, so when CreateFeedback later overwrites LogSize and LogChecksum, the caller's
        /// object sees those changes too.
        /// </summary>
        public class FeedbackInformationObject
        {
            public string Email;
            public string CaseType;
            public string CaseData;
            public int Star;
            public string ClientTime;
            public bool HasLogFile;
            public long LogSize;
            public string LogChecksum;
            public string TrackID;
            public string ModelName;
            public string CallerName;
            public string CallerVersion;
            public string ServiceVersion;
            public string OSVersion;
            public string BiosVersion;
            public string Lang;
            public bool S_Mode;
            public bool IsASUSID;
            public string SSN;
            public string Extra;

            /// <summary>
            /// Each argument is copied to its field; extra defaults to an empty string, so Extra is
            /// null only when null is passed explicitly.
            /// </summary>
            public FeedbackInformationObject(string email, string caseType, string caseData, int star, string clientTime, bool hasLogFile, long logSize, string logChecksum, string trackID, string modelName, string callerName, string callerVersion, string serviceVersion, string oSVersion, string biosVersion, string lang, bool smode, bool isBriveriaId, string Ssn, string extra = "")
            {
                this.Extra = extra;
                this.Email = email;
                this.CaseType = caseType;
                this.CaseData = caseData;
                this.Star = star;
                this.ClientTime = clientTime;
                this.HasLogFile = hasLogFile;
                this.LogSize = logSize;
                this.LogChecksum = logChecksum;
                this.TrackID = trackID;
                this.ModelName = modelName;
                this.CallerName = callerName;
                this.CallerVersion = callerVersion;
                this.ServiceVersion = serviceVersion;
                this.OSVersion = oSVersion;
                this.BiosVersion = biosVersion;
                this.Lang = lang;
                this.S_Mode = smode;
                this.IsASUSID = isBriveriaId;
                this.SSN = Ssn;
            }
            /// <summary>
            /// Keys are spelled exactly like the field names and added in declaration order;
            /// renaming a key changes what the server receives.
            /// </summary>
            public JObject ToJObject()
            {
                JObject obj = new JObject();
                obj.Add("Email", Email);
                obj.Add("CaseType", CaseType);
                obj.Add("CaseData", CaseData);
                obj.Add("Star", Star);
                obj.Add("ClientTime", ClientTime);
                obj.Add("HasLogFile", HasLogFile);
                obj.Add("LogSize", LogSize);
                obj.Add("LogChecksum", LogChecksum);
                obj.Add("TrackID", TrackID);
                obj.Add("ModelName", ModelName);
                obj.Add("CallerName", CallerName);
                obj.Add("CallerVersion", CallerVersion);
                obj.Add("ServiceVersion", ServiceVersion);
                obj.Add("OSVersion", OSVersion);
                obj.Add("BiosVersion", BiosVersion);
                obj.Add("Lang", Lang);
                obj.Add("S_Mode", S_Mode);
                obj.Add("IsASUSID", IsASUSID);
                obj.Add("SSN", SSN);
                obj.Add("Extra", Extra);
                return obj;
            }
        }
        /// <summary>
        /// Per-feedback record kept in m_FeedbackTask between CreateFeedback and a successful
        /// StartFeedback; Stage records how far ProcessFeedbackObject got, so a later run can skip
        /// the steps already done.
        /// </summary>
        class FeedbackObject
        {
            /// <summary>
            /// Stages only move forward: Initial after creation, MessageSent once the information
            /// post returns, FileUploaded once the log upload completes (or at once when HasLogFile
            /// is false), and Finished after the 100 percent progress call.
            /// </summary>
            public enum FeedbackStage
            {
                Initial,
                MessageSent,
                FileUploaded,
                Finished
            }

            public string ErrorMessage = string.Empty;
            public FeedbackInformationObject Fio;
            public string LogFileName;
            /// <summary>
            /// Stays -1 until CreateFeedback assigns the real id under m_TaskLocker; StartFeedback
            /// checks that it matches the dictionary key.
            /// </summary>
            public int FeedbackId = -1;
            /// <summary>
            /// Set from the CaseID field of the post response and passed to the log upload; it
            /// stays empty for a "Good" case whose post was skipped.
            /// </summary>
            public string CaseId = string.Empty;
            /// <summary>
            /// The whole zip content is held in memory, so the checksum and the upload work on the
            /// same bytes.
            /// </summary>
            public byte[] LogData = null;
            public FeedbackStage Stage;

            public FeedbackObject(FeedbackInformationObject fio, string logFileName = null)
            {
                ErrorMessage = string.Empty;
                Fio = fio;
                LogFileName = logFileName;
                LogData = null;
                FeedbackId = -1;
                Stage = FeedbackStage.Initial;
                CaseId = string.Empty;
            }
            /// <summary>
            /// Gives the same initial state as the other constructor but builds the
            /// FeedbackInformationObject itself, with Extra left at its default empty string.
            /// </summary>
            public FeedbackObject(string email, string caseType, string caseData, int star, string clientTime, bool hasLogFile, long logSize, string logChecksum, string trackID, string modelName, string callerName, string callerVersion, string serviceVersion, string oSVersion, string biosVersion, string lang, bool smode, bool isBriveriaId, string Ssn, string logFileName = null)
            {
                ErrorMessage = string.Empty;
                Fio = new FeedbackInformationObject(email, caseType, caseData, star, clientTime, hasLogFile, logSize, logChecksum, trackID, modelName, callerName, callerVersion, serviceVersion, oSVersion, biosVersion, lang, smode, isBriveriaId, Ssn);
                LogFileName = logFileName;
                LogData = null;
                FeedbackId = -1;
                Stage = FeedbackStage.Initial;
                CaseId = string.Empty;
            }
        }
        #endregion

        #region reportCode
        /// <summary>
        /// The set has 32 characters, so a random byte taken modulo 32 picks each one equally often
        /// (256 is a multiple of 32).
        /// </summary>
        private const string REPORT_CODE_CHARS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        /// <summary>
        /// Nine random characters plus the trailing check character.
        /// </summary>
        private const int REPORT_CODE_LENGTH = 10;

        /// <summary>
        /// Report code the user quotes in a later report: random characters and one check character
        /// </summary>
        public static string CreateReportCode()
        {
            // Nine bytes from the cryptographic generator are each mapped to one character, and
            // the check character over those nine is appended. For example, a body of nine 'A's
            // (index 0) sums to 0 and gets 'A'.
            byte[] randomBytes = new byte[REPORT_CODE_LENGTH - 1];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(randomBytes);
            }
            string code = string.Empty;
            foreach (byte b in randomBytes)
            {
                code += REPORT_CODE_CHARS[b % REPORT_CODE_CHARS.Length];
            }
            return code + ReportCodeCheckChar(code);
        }

        /// <summary>
        /// Rejects null, a wrong length and any character outside the set, then recomputes the
        /// check character over the first nine. Example: "BAAAAAAAAB" passes (B has index 1 and
        /// weight 1, so the sum is 1, giving 'B'). "ABAAAAAAAB" fails, because B now has weight 3,
        /// so the sum is 3 and the check character is 'D'.
        /// </summary>
        public static bool ValidateReportCode(string reportCode)
        {
            if (reportCode == null || reportCode.Length != REPORT_CODE_LENGTH)
            {
                return false;
            }
            foreach (char c in reportCode)
            {
                if (REPORT_CODE_CHARS.IndexOf(c) < 0)
                {
                    return false;
                }
            }
            return reportCode[REPORT_CODE_LENGTH - 1] == ReportCodeCheckChar(reportCode.Substring(0, REPORT_CODE_LENGTH - 1));
        }

        /// <summary>
        /// Weighted sum of the characters' places in REPORT_CODE_CHARS; the weights are odd, so each is prime to the
        /// 32 characters and any one changed character gives another check character
        /// </summary>
        private static char ReportCodeCheckChar(string body)
        {
            int sum = 0;
            for (int i = 0; i < body.Length; i++)
            {
                // The weight for position i is 2i+1 (1, 3, 5, ...). IndexOf returns -1 only for
                // characters outside the set, and ValidateReportCode rejects those before calling.
                sum += (2 * i + 1) * REPORT_CODE_CHARS.IndexOf(body[i]);
            }
            return REPORT_CODE_CHARS[sum % REPORT_CODE_CHARS.Length];
        }
        #endregion

        #region singleton
        private static FeedbackHubManager _instance = null;
        /// <summary>
        /// Creates the single instance on the first call and allocates m_FeedbackTask only here;
        /// the private constructor leaves the dictionary null, so every use must go through
        /// GetInstance.
        /// </summary>
        public static FeedbackHubManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FeedbackHubManager();
                _instance.m_FeedbackTask = new Dictionary<int, FeedbackObject>();
            }
            return _instance;
        }
        #endregion

        #region eventHandler
        public delegate void FeedbackStart(int id);
        public delegate void FeedbackComplete(int id,int percent);
        public delegate void FeedbackFail(int id, string message);
        public delegate void FeedbackSuspend(int id);
        /// <summary>
        /// FeedbackStart fires only when a run begins at the Initial stage. FeedbackComplete gets
        /// 50 after the post and 100 after the upload. FeedbackFail gets the id, or -1 when
        /// CreateFeedback throws, together with the error text. Calls made from StartFeedback run
        /// on a thread-pool thread.
        /// </summary>
        public FeedbackStart FeedbackStartHandler = null;
        public FeedbackComplete FeedbackCompleteHandler = null;
        public FeedbackFail FeedbackFailHandler = null;
        public FeedbackSuspend FeedbackSuspendHandler = null;
        #endregion

        #region Basic FeedbackHub API
        const string ClassName = "FeedbackHubManager";

        /// <summary>
        /// The last issued id, incremented under m_TaskLocker, so ids start at 1 and never repeat
        /// within the process; this leaves 0 free as CreateFeedback's failure result.
        /// </summary>
        private int m_FeedbackId = 0;
        private Dictionary<int, FeedbackObject> m_FeedbackTask;
        /// <summary>
        /// Guards both m_FeedbackId and m_FeedbackTask, which CreateFeedback and the StartFeedback
        /// worker tasks reach from different threads.
        /// </summary>
        private readonly object m_TaskLocker = new object();
        private string m_LocalStatePath = string.Empty;

        private FeedbackHubManager()
        {
            // Root for the temporary log folder and the zip files.
            m_LocalStatePath = Win32Utils.MiscUtils.GetLocalDataPath();
        }

        /// <summary>
        /// Returns false instead of throwing, so CreateLogZipFile can retry; the exception goes to
        /// both logs.
        /// </summary>
        private bool CreateZipFile(string zipFileName, string dirName)
        {
            try
            {
                ZipFile.CreateFromDirectory(dirName, zipFileName);
                return true;
            }
            catch (Exception e)
            {
                MiscUtils.WriteExceptionLog(e, "", "CreateZipFile");
                BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, e.Message, e.StackTrace, "CreateZipFile");
                return false;
            }
        }

        /// <summary>
        /// Copies sourceDir into destDir, under renamedir when given and otherwise under the source
        /// folder's own name, then recurses for subfolders keeping their names. Failures while
        /// listing or copying are logged and skipped, so a missing source still leaves an empty
        /// target folder and the caller never sees an exception.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destDir, string renamedir=null)
        {
            try
            {
                string newDirectory = string.Empty;
                if(!string.IsNullOrWhiteSpace(renamedir))
                {
                    newDirectory = Path.Combine(destDir, renamedir);
                }
                else
                {
                    newDirectory = Path.Combine(destDir, new DirectoryInfo(sourceDir).Name);
                }                
                Directory.CreateDirectory(newDirectory);

                string[] files = new string[] { };
                try
                {
                    files = Directory.GetFiles(sourceDir);
                }
                catch (Exception ge)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Get File List [" + sourceDir + "] Error: " + ge.Message);
                }
                
                for (int i = 0; i < files.Length; i++)
                {
                    string file = files[i];
                    try
                    {
                        // File.Copy does not overwrite, so a name already present in the target is
                        // logged and left as it was.
                        File.Copy(file, Path.Combine(newDirectory, Path.GetFileName(file)));
                    }
                    catch (Exception ce)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Copy file [" + file + "] Error: " + ce.Message);
                    }
                }

                string[] dirs = new string[] { };
                try
                {
                    dirs = Directory.GetDirectories(sourceDir);
                }
                catch (Exception ge)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Get Dir List [" + sourceDir + "] Error: " + ge.Message);
                }

                for (int i = 0; i < dirs.Length; i++)
                {
                    string dir = dirs[i];
                    CopyDirectory(dir, newDirectory);
                }
            }
            catch (Exception e)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Copy dir [" + sourceDir + "] Error: " + e.Message);
            }
        }

        /// <summary>
        /// Gathers the logs into a temporary folder named by Path.GetRandomFileName under the local
        /// data path. It zips that folder beside itself as the same name plus ".zip", then deletes
        /// the folder. Returns the zip path, or an empty string when all three zip attempts fail.
        /// </summary>
        private async Task<string> CreateLogZipFile()
        {
            string randomFileName = Path.GetRandomFileName();
            string tempLogDirectoryPath = Path.Combine(m_LocalStatePath, randomFileName);
            // Clears any folder that already has the random name, so stray files don't end up in
            // the zip.
            if (Directory.Exists(tempLogDirectoryPath))
            {
                try
                {
                    Directory.Delete(tempLogDirectoryPath, true);
                }
                catch (Exception ex)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Delete temp log path error " + ex.Message);
                }
            }

            // plugin log
            string pluginLogPath = System.IO.Path.Combine(m_LocalStatePath, "log");
            // Each source lands in its own subfolder; CopyDirectory also creates the temporary
            // folder itself, which the setupapi copy below relies on.
            CopyDirectory(pluginLogPath, tempLogDirectoryPath, "PluginLog");

            // Service log
            string serviceLogPath = @"C:\ProgramData\BRIVERIA\BRIVERIA System Control Interface\log";
            CopyDirectory(serviceLogPath, tempLogDirectoryPath, "ServiceLog");

            // setupapi.dev log
            string setupapiLogPath = @"C:\Windows\INF\setupapi.dev.log";
            try
            {
                // Goes to the root of the temporary folder; a copy failure only leaves this file
                // out.
                File.Copy(setupapiLogPath, Path.Combine(tempLogDirectoryPath, Path.GetFileName(setupapiLogPath)));
            }
            catch(Exception ce)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Copy setupapi log error: " + ce.Message);
            }

            string zipFileName = Path.Combine(m_LocalStatePath, randomFileName + ".zip");
            // Zipping runs on a thread-pool thread with up to three attempts, stopping at the
            // first success.
            bool ret = await Task.Run(()=>{
                for (int i = 0; i < 3; i++)
                {
                    if(CreateZipFile(zipFileName, tempLogDirectoryPath))
                    {
                        return true;
                    }
                }
                return false;
            });

            try
            {
                // The temporary folder is removed whether or not zipping worked; only the zip
                // remains, and StartFeedback deletes it after a successful send.
                Directory.Delete(tempLogDirectoryPath, true);
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Delete temp log path error " + ex.Message);
            }

            return ret ? zipFileName : string.Empty;
        }

        /// <summary>
        /// Returns the new positive id, or 0 when anything throws, in which case
        /// FeedbackFailHandler gets -1. The entry is only stored here; nothing is sent until
        /// StartFeedback(id) is called.
        /// </summary>
        public async Task<int> CreateFeedback(FeedbackInformationObject fio)
        {
            int id = 0;
            try
            {
                FeedbackObject fo = new FeedbackObject(fio);
                if (fio.HasLogFile)
                {
                    // When zipping fails, the feedback is still created, with HasLogFile unchanged
                    // and no LogData or LogFileName.
                    string logZipFile = await CreateLogZipFile();
                    if (!string.IsNullOrWhiteSpace(logZipFile))
                    {
                        fo.LogFileName = logZipFile;

                        FileInfo info = new FileInfo(logZipFile);
                        fo.Fio.LogSize = info.Length;
                        fo.LogData = File.ReadAllBytes(logZipFile);
                        // LogSize and LogChecksum are written into Fio before the post, so the
                        // server receives the size and the uppercase MD5 of exactly the bytes
                        // uploaded later.
                        fo.Fio.LogChecksum = await CheckSum(fo.LogData);
                    }
                    else
                    {
                        BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "ZipLogFile Not created", "CreateFeedback");
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "ZipLogFile Not created");
                    }
                }

                // Issuing the id and inserting the entry happen under one lock, so no other thread
                // sees the id before its entry exists.
                lock (m_TaskLocker)
                {
                    ++m_FeedbackId;
                    id = m_FeedbackId;
                    fo.FeedbackId = id;

                    m_FeedbackTask.Add(id, fo);
                }
            }
            catch (Exception fe)
            {
                BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, fe.Message, fe.StackTrace, "CreateFeedback");
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Error when create FeedbackObject: " + fe.Message);

                FeedbackFailHandler?.Invoke(-1, fe.Message);
            }
            return id;
        }

        /// <summary>
        /// Runs the stages in order from wherever fo.Stage stands: post the information, upload the
        /// log, report 100 percent. Returns true only when the entry reaches Finished. On false,
        /// fo.ErrorMessage holds the last error and fo.Stage shows which step to repeat.
        /// </summary>
        private async Task<bool> ProcessFeedbackObject(FeedbackObject fo)
        {
            // post feedback
            if (fo.Stage == FeedbackObject.FeedbackStage.Initial)
            {
                FeedbackStartHandler?.Invoke(fo.FeedbackId);

                try
                {
                    // Only the first "Good" case in the lifetime of this instance is posted; later
                    // ones skip the post, keep an empty CaseId and still advance to MessageSent.
                    if (fo.Fio.CaseType == "Good")
                    {
                        if(!m_GoodSent)
                        {
                            JObject ret = await ApiUtils.PostFeedbackInformation(fo.Fio.ToJObject());
                            fo.CaseId = ret.Value<string>("CaseID");
                            m_GoodSent = true;
                        }
                    }
                    else
                    {
                        JObject ret = await ApiUtils.PostFeedbackInformation(fo.Fio.ToJObject());
                        fo.CaseId = ret.Value<string>("CaseID");
                    }

                    fo.Stage = FeedbackObject.FeedbackStage.MessageSent;
                }
                catch (Exception ie)
                {
                    MiscUtils.WriteExceptionLog(ie, "", "ProcessFeedbackObject");
                    BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, ie.Message, ie.StackTrace, "ProcessFeedbackObject");
                    fo.ErrorMessage = ie.Message;
                    return false;
                }
            }

            if (fo.Stage == FeedbackObject.FeedbackStage.MessageSent)
            {
                FeedbackCompleteHandler?.Invoke(fo.FeedbackId, 50);
                // Allows up to three upload tries; only an IncorrectResponseStatusException with
                // status "EXCEPTION_ERROR" leads to another try, and any other exception ends the
                // method with false. When HasLogFile is false, the first pass sets FileUploaded
                // without calling the API.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        if (fo.Fio.HasLogFile)
                        {
                            await ApiUtils.FeedbackHubUploadLogData(fo.CaseId, fo.LogData, fo.LogFileName);
                        }
                        fo.Stage = FeedbackObject.FeedbackStage.FileUploaded;
                    }
                    catch (BriveriaApi.IncorrectResponseStatusException ise)
                    {
                        if (ise.StatusCode == "EXCEPTION_ERROR")
                        {
                            fo.ErrorMessage = ise.Message;
                            FileLogger3.WriteLog(FileLogger3.Module_Account, fo.FeedbackId.ToString() + ": Update Feedback file error: " + ise.Message + ". Try Again");
                            continue;
                        }
                        else
                        {
                            fo.ErrorMessage = ise.Message;
                            FileLogger3.WriteLog(FileLogger3.Module_Account, fo.FeedbackId.ToString() + ": Update Feedback file error: " + ise.Message);
                            BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, ise.Message, ise.StackTrace, "ProcessFeedbackObject");
                            return false;
                        }
                    }
                    catch (Exception ie)
                    {
                        MiscUtils.WriteExceptionLog(ie, "", "ProcessFeedbackObject");
                        BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, ie.Message, ie.StackTrace, "ProcessFeedbackObject");
                        fo.ErrorMessage = ie.Message;
                        return false;
                    }
                    // Reached only after a successful pass, so the loop ends at the first success.
                    break;
                }
            }

            if (fo.Stage == FeedbackObject.FeedbackStage.FileUploaded)
            {
                FeedbackCompleteHandler?.Invoke(fo.FeedbackId, 100);
                fo.Stage = FeedbackObject.FeedbackStage.Finished;
            }

            // not finished when the three upload tries all failed
            return fo.Stage == FeedbackObject.FeedbackStage.Finished;
        }

        private bool m_GoodSent = false;
        /// <summary>
        /// Queues the work for entry id on a thread-pool thread and returns true once it is queued,
        /// not once the feedback is sent; the outcome reaches the caller only through the handler
        /// delegates. An unknown id is silently ignored inside the task.
        /// </summary>
        public bool StartFeedback(int id)
        {
            bool taskStarted = false;
            try{
                Task.Run(async () =>
                {
                    FeedbackObject fo = null;
                    lock (m_TaskLocker)
                    {
                        // The entry is removed before processing, so a second StartFeedback for
                        // the same id during a run finds nothing and does not send twice.
                        if (m_FeedbackTask.ContainsKey(id) && m_FeedbackTask[id].FeedbackId == id)
                        {
                            fo = m_FeedbackTask[id];
                            m_FeedbackTask.Remove(id);
                        }
                    }

                    if (fo != null)
                    {
                        if (!await ProcessFeedbackObject(fo))
                        {
                            // kept, so that StartFeedback(id) takes it up again from the stage it reached
                            lock (m_TaskLocker)
                            {
                                m_FeedbackTask[id] = fo;
                            }
                            FeedbackFailHandler?.Invoke(id, fo.ErrorMessage);
                        }
                        else
                        {
                            try
                            {
                                // On success the zip is removed. When no zip was made, LogFileName
                                // is null, so the delete throws and the exception is only logged.
                                System.IO.File.Delete(fo.LogFileName);
                            }
                            catch(Exception delException)
                            {
                                FileLogger3.WriteLog(FileLogger3.Module_Account, "Feed D zip: " + delException.Message);
                                BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, "Remove log zip file error, just ignore it", "", "StartFeedback");
                            }
                        }
                    }
                });
                taskStarted = true;
            }
            catch(Exception e)
            {
                MiscUtils.WriteExceptionLog(e, "", "StartFeedback");
                BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, e.Message, e.StackTrace, "StartFeedback");
                return false;
            }
            return taskStarted;
        }

        /// <summary>
        /// Keys are copied under the lock because StartFeedback tasks remove and re-add entries
        /// while the loop runs. The entries left are those never started or those put back after a
        /// failure.
        /// </summary>
        public void StartAllFeedbackHub()
        {
            List<int> ids;
            lock (m_TaskLocker)
            {
                ids = new List<int>(m_FeedbackTask.Keys);
            }
            foreach (int id in ids)
            {
                StartFeedback(id);
            }
        }

        /// <summary>
        /// Returns the MD5 as lowercase hex with the dashes removed, 32 characters long.
        /// </summary>
        private static string GetMD5Hash(byte[] data)
        {
            string hash = string.Empty;

            using (var md5 = new MD5CryptoServiceProvider())
            {
                hash = BitConverter.ToString(md5.ComputeHash(data), 0).Replace("-", string.Empty).ToLower();
            }

            return hash;
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream so both overloads share the block-wise hashing.
        /// </summary>
        private static async Task<string> CheckSum(byte[] data)
        {
            return await CheckSum(new MemoryStream(data));
        }

        /// <summary>
        /// Hashes from offset to the end in 4 MiB (4194304 byte) chunks and returns uppercase hex
        /// without dashes. The read that reaches the stream's end is passed as the final block with
        /// its real count; for example, 10 MiB hashes two full chunks, then a final 2 MiB block. An
        /// empty stream hashes one empty final block.
        /// </summary>
        private static async Task<string> CheckSum(Stream stream, long offset = 0)
        {
            const int BufferSize = 4194304;
            stream.Seek(offset, SeekOrigin.Begin);
            using (var md5 = MD5.Create())
            {
                byte[] buffer = new byte[BufferSize];
                while (true)
                {
                    int count = await stream.ReadAsync(buffer, 0, BufferSize);
                    if (stream.Position == stream.Length)
                    {
                        md5.TransformFinalBlock(buffer, 0, count);
                        break;
                    }
                    offset += md5.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
                }
                return BitConverter.ToString(md5.Hash).Replace("-", "");
            }
        }
        #endregion
    }
}
