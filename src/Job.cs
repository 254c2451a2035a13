/*
 * Carries one input file through an OCR service and onto disk. UploadFile sends the file's bytes
 * through the shared service client and keeps the returned job GUID. DownloadFile polls the
 * service's numeric status, writes the result to the output path and can delete the input.
 * ProcessOneStep calls both in turn, and each acts only when Status is at its own stage, so a job
 * moves from collected to uploaded to downloaded to finished over one or more calls. Failures go
 * through the Error setter, which also raises CountAttempts, and log entries collect in Errors
 * until the dispatcher takes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Globalization;
using Microsoft.Win32;
using AutoOCRCSCL.Properties;

namespace AutoOCRCSCL
{
    public class Job
    {
        #region static private
        /// <summary>
        /// Same instance as AutoOCRHelper.client, shared by every job; JobsDispatcher also calls it
        /// through Job.client for its connection check.
        /// </summary>
        static internal AutoOCRCSCL.ServiceReference1.AutoOCRService2Client client = AutoOCRHelper.client;
        /// <summary>
        /// Changed only through Interlocked in the two helpers below, so uploads running on several
        /// worker threads at once keep an exact count.
        /// </summary>
        private static int _uploadCounter = 0;
        /// <summary>
        /// Arguments for one UploadJob call; the constructor gives the string fields non-null
        /// defaults, so Ext.ToUpper() in UploadJob works even on an object that never set Ext.
        /// </summary>
        private class UploadJobData
        {
            public string Ext { get; set; }
            public string SettingsName { get; set; }
            public int MaxPages { get; set; }
            public string AdditionalOutput { get; set; }
            public string Label { get; set; }
            public string FilePath { get; set; }
            public int Priority { get; set; }
            public string GfiName { get; set; }

            public UploadJobData()
            {
                this.Ext = "";
                this.SettingsName = "";
                this.AdditionalOutput = "";
                this.Priority = 5;
                this.GfiName = "";
            }
        }

        delegate void AddJobSyncDelegate(AutoOCRCSCL.ServiceReference1.JobResult jobResult);

        static private void IncrementUploadCounter()
        {
            Interlocked.Increment(ref _uploadCounter);
        }

        static private void DecrementUploadCounter()
        {
            Interlocked.Decrement(ref _uploadCounter);
        }


        #endregion

        /// <summary>
        /// Both stopped and finished make the dispatcher remove the job. The final block of
        /// DownloadFile turns error into finished, but only on paths that reach that block.
        /// </summary>
        internal enum jobStatus
        {
            collected = 0,
            stopped = 1,
            uploaded = 2,
            downloaded = 3,
            finished = 4,
            error = 5
        }
        /// <summary>
        /// Earliest time GetNextJob may hand out a job that has already failed once; the dispatcher
        /// sets it to now plus WaitingTime.
        /// </summary>
        internal DateTime AllowedStartTime;
        /// <summary>
        /// Guarded by locking the list itself, both here and in the dispatcher's AddError, because
        /// workers and the dispatcher both add to it.
        /// </summary>
        internal List<ErrorRecord> Errors = new List<ErrorRecord>();
        private int _maxAttempts;
        private int _waitingTime;
        private string _error;

        internal int Id { get; set; }
        internal int ExitStatusCode { get; set; }
        internal string InputFile { get; set; }
        internal bool DelInFile { get; set; }
        internal bool SkipLockedFile { get; set; }
        internal string OutputFile { get; set; }
        internal bool Overwrite { get; set; }
        internal string ErrorsFolder { get; set; }
        internal string Profile { get; set; }
        internal string JobGuId { get; set; }
        internal int ProcessingTimeout { get; set; }
        internal string TempFolder { get; set; }
        private string Guid { get; set; }
        internal string NewFileName { get; set; }
        /// <summary>
        /// A zero or negative setting reads as 1, so every job gets at least one try.
        /// </summary>
        internal int MaxAttempts
        {
            get
            {
                if (_maxAttempts > 0)
                    return _maxAttempts; else
                    return 1;
            }
            set
            {
                _maxAttempts = value;
            }
        }
        /// <summary>
        /// Seconds between retries; a zero or negative setting reads as 10.
        /// </summary>
        internal int WaitingTime
        {
            get
            {
                if (_waitingTime > 0)
                    return _waitingTime; else
                    return 10;
            }
            set
            {
                _waitingTime = value;
            }
        }
        internal int CountAttempts { get; set; }
        /// <summary>
        /// Every assignment counts as a failed attempt, even an empty string. Code that clears the
        /// error without counting an attempt writes _error directly instead.
        /// </summary>
        internal string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                CountAttempts++;
            }
        }
        internal bool Working { get; set; }
        internal jobStatus Status { get; set; }

        /// <summary>
        /// Overwrite comes from the global AutoOCRHelper setting, not from a parameter. TempFolder
        /// ends in a fresh GUID, so each job gets its own folder under the system temp path.
        /// </summary>
        internal Job(string inputFile, bool delInFile, string outputFile, string errorFolder, string profile,
            int maxAttempts, int waitingTime, int processingTimeout, bool skipLockedFile, string newFileName)
        {
            InputFile = inputFile;
            DelInFile = delInFile;
            OutputFile = outputFile;
            ErrorsFolder = errorFolder;
            Profile = profile;
            MaxAttempts = maxAttempts;
            WaitingTime = waitingTime;
            ProcessingTimeout = processingTimeout;
            SkipLockedFile = skipLockedFile;
            Overwrite = AutoOCRHelper.Overwrite;
            NewFileName = newFileName;
            Guid = System.Guid.NewGuid().ToString().Trim(new char[] { '{', '}' });
            TempFolder = Path.Combine(System.IO.Path.GetTempPath(), "GalviVel", Resources.AppName, Guid);
            Status = jobStatus.collected;
            Working = false;
            _error = "";
        }
        /// <summary>
        /// Looks for each placeholder in a lowercase copy, then replaces it in any letter case. For
        /// input C:\in\Scan.TIF with profile Default, "{origname}_{profile}.{origext}" becomes
        /// "Scan_Default.tif". {date} and {time} use the local clock at the moment of the call.
        /// </summary>
        private string GetPathWithoutVariables(string path)
        {
            string lowerPath = path.ToLower();
            if (lowerPath.Contains("{date}"))
                path = System.Text.RegularExpressions.Regex.Replace(path, "{date}", DateTime.Now.ToString("yyyy.MM.dd"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (lowerPath.Contains("{time}"))
                path = System.Text.RegularExpressions.Regex.Replace(path, "{time}", DateTime.Now.ToString("HH.mm.ss.fff"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (lowerPath.Contains("{origname}"))
                path = System.Text.RegularExpressions.Regex.Replace(path, "{origname}", Path.GetFileNameWithoutExtension(InputFile), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (lowerPath.Contains("{origext}"))
                path = System.Text.RegularExpressions.Regex.Replace(path, "{origext}", Path.GetExtension(InputFile).ToLower().TrimStart(new char[] { '.' }), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (lowerPath.Contains("{profile}"))
                path = System.Text.RegularExpressions.Regex.Replace(path, "{profile}", Profile, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            return path;
        }
        /// <summary>
        /// Returns true both when the file cannot be opened for writing and when it does not exist.
        /// Only a file that opens for writing and closes again counts as unlocked.
        /// </summary>
        public static bool IsLocked(string filePath)
        {
            if (System.IO.File.Exists(filePath))
                try
                {
                    using (FileStream s = System.IO.File.OpenWrite(filePath))
                        s.Close();

                    return false;
                }
                catch
                {
                    //fall out to and return true, we had a problem writing to file.
                }

            return true;
        }
        private static bool IsFileReadOnly(string filePath)
        {
            FileInfo info = new FileInfo(filePath);
            return info.IsReadOnly;
        }
        /// <summary>
        /// Records carry this job's Id and a timestamp formatted in the current thread's culture.
        /// </summary>
        private void AddRecordToLog(int typeMessage, string errorKeyword, string shortText, string inFile, string profile, string errorMessage, string action, string endFolder = "")
        {
            lock (Errors)
            {
                ErrorRecord newError = new ErrorRecord()
                {
                    TypeMessage = typeMessage,
                    DateTime = DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    ErrorKeyword = errorKeyword,
                    ShortText = shortText,
                    InFilePath = inFile,
                    Profile = profile,
                    ID = Id,
                    ErrorMessage = errorMessage,
                    Action = action,
                    EndFolderPath = endFolder
                };
                Errors.Add(newError);
            }
        }
        /// <summary>
        /// An exception from reading the input or from the upload call reaches UploadFile, which
        /// records it as the job's error.
        /// </summary>
        private void UploadJob(UploadJobData uploadData)
        {
            // Increment the counter by 1
            IncrementUploadCounter();
             // The finally block lowers the counter even when ReadAllBytes or the service call
             // throws. If jobResult is null, the inner catch swallows the failure and JobGuId
             // keeps its old value.
             try
            {
                AutoOCRCSCL.ServiceReference1.JobResult jobResult =
                    client.UploadJobEx3(uploadData.Ext.ToUpper(), uploadData.SettingsName, uploadData.MaxPages,
                    uploadData.AdditionalOutput, uploadData.Label, System.IO.File.ReadAllBytes(uploadData.FilePath));
                try
                {
                    JobGuId = jobResult.JobGuid;
                }
                catch { ;}
            }
            finally
            {
                // Decrement the counter by 1
                DecrementUploadCounter();
            }
        }
        internal void UploadFile()
        {
            // A temp folder that cannot be created sets Error, which counts an attempt, and skips
            // the upload for this step.
            try
            {
                if (!Directory.Exists(TempFolder))
                    Directory.CreateDirectory(TempFolder);
            }
            catch (Exception e)
            {
                Error = e.Message;
                return;
            }

            if (Status == jobStatus.collected)
            {
                if (System.IO.File.Exists(InputFile))
                {
                    // Clears the read-only attribute so the write-open test in IsLocked can
                    // succeed. If that fails, the failure is ignored and IsLocked decides.
                    if (IsFileReadOnly(InputFile))
                        try
                        {
                            System.IO.File.SetAttributes(InputFile, System.IO.FileAttributes.Normal);
                        }
                        catch
                        {

                        }
                    // The marker sits beside the input as "<name>.lock". The dispatcher skips any
                    // input that has one when it collects files.
                    string lockFilePath = Path.Combine(Path.GetDirectoryName(InputFile), Path.GetFileName(InputFile) + ".lock");
                    if (IsLocked(InputFile))
                    {
                        // With SkipLockedFile the job ends at once with exit code 1 and leaves a
                        // marker. Otherwise it waits 100 ms and returns still collected with no
                        // Error set, so no attempt is counted and GetNextJob can hand it out again
                        // straight away.
                        if (SkipLockedFile)
                        {
                            try
                            {
                                if (!System.IO.File.Exists(lockFilePath))
                                    System.IO.File.Create(lockFilePath).Dispose();
                            }
                            catch { ;}
                            ExitStatusCode = 1;
                            Status = jobStatus.finished;

                            AddRecordToLog(2, "ERROR", Resources.FileIsBlocked, InputFile, Profile, "Ok", Resources.LockFileIsCreated, "");
                        }
                        else
                            Thread.Sleep(100);

                        return;
                    }
                    if (client != null)
                    {
                        try
                        {
                            if (client != null)
                            {
                                int maxPages = -1;

                                // Build the UploadJobData object to pass as a parameter in UploadJob
                                UploadJobData uploadData = new UploadJobData()
                                {
                                    Ext = Path.GetExtension(InputFile).ToLower().TrimStart(new char[] { '.' }),
                                    SettingsName = Profile,
                                    MaxPages = maxPages,
                                    Label = Path.GetFileName(InputFile),
                                    FilePath = InputFile,
                                    Priority = 5,
                                    GfiName = ""
                                };

                                UploadJob(uploadData);

                                // Waits 5 s before the first status query. A status of 0 covers
                                // both a real 0 and a failed query, since GetStatus maps
                                // exceptions to 0. Status 6 or higher is a conversion failure and
                                // 1 to 5 means uploaded. A negative value matches no branch, so
                                // the job stays collected.
                                Thread.Sleep(5000);
                                int status = GetStatus();
                                if (status == 0)
                                {
                                    Error = Resources.strConnectionFailed;
                                    Status = jobStatus.stopped;
                                }
                                else if (status >= 6)
                                {
                                    // Each Error assignment counts an attempt, so a successful
                                    // GetJob adds two. If GetJob throws, ErrorConverting stays as
                                    // the error and the job stays collected for a retry.
                                    Error = Resources.ErrorConverting;
                                    try
                                    {
                                        ServiceReference1.JobResult result = client.GetJob(JobGuId);
                                        Error = result.Errors;
                                        Status = jobStatus.finished;
                                        MoveToErrorFolder(Error);
                                        ExitStatusCode = -1;
                                    }
                                    catch
                                    {
                                        
                                    }
                                }
                                else if (status > 0 && status < 6)
                                {
                                    // Written through the field so that clearing the error does
                                    // not count as an attempt.
                                    _error = string.Empty;
                                    AddRecordToLog(2, "EVENT", Resources.eventUploaded, InputFile, Profile, "Ok", "");
                                    Status = jobStatus.uploaded;
                                }
                            }
                            
                        }
                        catch (Exception e)
                        {
                            // Any exception from reading or uploading leaves the status at
                            // collected, so the next step tries the upload again.
                            Error = e.Message;

                        }
                    }
                }
                else
                {
                    Error = Resources.FileNotExist;
                    Status = jobStatus.stopped;
                }
            }
        }
        internal void DownloadFile()
        {
            if (Status == jobStatus.uploaded)
            {
                // Polls once a second until the status reaches 4 or higher, drops to 0, or
                // ProcessingTimeout + 1 polls pass. With the default of 120, that is at most 121
                // waits of one second each.
                int status = GetStatus();
                int i = 0;
                while (i <= ProcessingTimeout && status != 0 && status < 4)
                {
                    Thread.Sleep(1000);
                    i++;
                    status = GetStatus();
                }

                // Status 4 is the only value that leads to a download.
                if (status == 4)
                {
                    bool removeFile = false;
                    byte[] results = client.DownloadResult(JobGuId, 0, removeFile);

                    // An empty result sets Error and leaves the job uploaded, so the next step
                    // polls and downloads again.
                    if (results == null || results.Length == 0)
                    {
                        Error = Resources.DownloadFailed;
                        return;
                    }

                    try
                    {
                        // Placeholders are expanded only when NewFileName is set. Example: output
                        // D:\out\a.pdf with NewFileName "{origname}.pdf" and input C:\in\Scan.tif
                        // gives D:\out\Scan.pdf.
                        if (!String.IsNullOrWhiteSpace(NewFileName))
                            OutputFile = GetPathWithoutVariables(Path.Combine(Path.GetDirectoryName(OutputFile), NewFileName));
                        string folder = Path.GetDirectoryName(OutputFile);
                        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                        // Checked before writing, so the overwrite event below is logged only when
                        // a file was really replaced.
                        bool isOverwrite = System.IO.File.Exists(OutputFile);

                        CopyFile(results, OutputFile, Overwrite);

                        Status = jobStatus.downloaded;
                        _error = string.Empty;
                        AddRecordToLog(2, "EVENT", Resources.eventDownload, InputFile, Profile, "Ok", "", Path.GetDirectoryName(OutputFile));

                        if (isOverwrite && Overwrite)
                            AddRecordToLog(2, "EVENT", Resources.FileIsOverwritten, InputFile, Profile, "Ok", "", Path.GetDirectoryName(OutputFile));
                    }
                    catch (Exception e)
                    {
                        Error = e.Message;

                    }
                }
                else
                {
                    // The connection-failure and timeout branches return early. Only the
                    // conversion-error branch reaches the final block that turns error into
                    // finished with exit code -1.
                    if (status == 0)
                    {
                        AddRecordToLog(1, "ERROR", "", InputFile, Profile, Resources.strConnectionFailed, "");
                        Status = jobStatus.error;

                        Thread.Sleep(500);//wait untill other errors added
                        return;
                    }
                    else if (status >= 6)
                    {
                        AddRecordToLog(1, "ERROR", "", InputFile, Profile, Resources.ErrorConverting, "");
                        Status = jobStatus.error;
                    }
                    else
                    {
                        AddRecordToLog(1, "ERROR", "", InputFile, Profile, Resources.TimeLimitExceeded, "");
                        Status = jobStatus.error;
                        return;
                    }
                }
            }

            if (Status == jobStatus.downloaded)
            {
                try
                {
                    // The input is deleted only when DelInFile is set and the output did not
                    // replace the input in place. Deleting would otherwise remove the new result:
                    // the comparison ignores case, and with Overwrite off CopyFile writes to a
                    // numbered name instead.
                    if (InputFile.ToUpper() != OutputFile.ToUpper() || !Overwrite)
                        if (DelInFile)
                            if (System.IO.File.Exists(InputFile))
                            {
                                System.IO.File.Delete(InputFile);
                                AddRecordToLog(2, "EVENT", Resources.eventDeleted, InputFile, Profile, "Ok", "");
                            }
                    Status = jobStatus.finished;
                    _error = string.Empty;
                    // A job that succeeds has its count reset, so earlier failed attempts no
                    // longer show.
                    CountAttempts = 0;
                }
                catch (Exception e)
                {
                    // If deletion fails, Error counts an attempt and the status stays downloaded,
                    // so a retry repeats only the deletion.
                    Error = e.Message;
                }
            }

            if (Status == jobStatus.error)
            {
                Status = jobStatus.finished;
                ExitStatusCode = -1;
            }
        }
        /// <summary>
        /// With overwrite on, WriteAllBytes replaces any existing file. With it off, an existing
        /// target gets a numbered name instead: if a.pdf and a_1.pdf exist, the data goes to
        /// a_2.pdf.
        /// </summary>
        private void CopyFile(byte[] data, string outFile, bool overwrite = true)
        {
            string outDir = Path.GetDirectoryName(outFile);
            // A folder that cannot be created is ignored here; WriteAllBytes then throws, and the
            // exception reaches the caller's catch.
            if (!Directory.Exists(outDir))
            {
                try
                {
                    Directory.CreateDirectory(outDir);
                }
                catch { ;}
            }

            if (!overwrite)
            {
                if (System.IO.File.Exists(outFile))
                {
                    int i = 0;
                    string rangOutputFile;
                    do
                    {
                        i++;
                        rangOutputFile = Path.Combine(Path.GetDirectoryName(outFile), Path.GetFileNameWithoutExtension(outFile) + "_" + i + Path.GetExtension(outFile));
                    } while (System.IO.File.Exists(rangOutputFile));

                    outFile = rangOutputFile;
                }
                if (!Directory.Exists(Path.GetDirectoryName(outFile)))
                    Directory.CreateDirectory(Path.GetDirectoryName(outFile));
            }

            System.IO.File.WriteAllBytes(outFile, data);
        }
        /// <summary>
        /// Copies the input into ErrorsFolder, replacing any file of the same name, then deletes
        /// the input and the job's temp folder, and logs last. A failure anywhere in this chain
        /// skips the steps after it, including the log record.
        /// </summary>
        private void MoveToErrorFolder(string error)
        {
            try
            {
                if (!Directory.Exists(ErrorsFolder))
                    Directory.CreateDirectory(ErrorsFolder);
            }
            catch (Exception e)
            {
                Error = e.Message;
                return;
            }
            try
            {
                System.IO.File.Copy(InputFile, System.IO.Path.Combine(ErrorsFolder, System.IO.Path.GetFileName(InputFile)), true);
                System.IO.File.Delete(InputFile);
                System.IO.Directory.Delete(TempFolder, true);
                AddRecordToLog(1, "ERROR", "", InputFile, Profile, error, Resources.MovedToErrorFolder, ErrorsFolder);
            }
            catch { ;}
        }
        /// <summary>
        /// Because each stage checks Status, a job that uploads in this call goes straight on to
        /// polling and download in the same call.
        /// </summary>
        internal void ProcessOneStep()
        {
            UploadFile();
            DownloadFile();
        }
        /// <summary>
        /// Any exception, such as a lost connection or a null GUID, becomes 0, which callers treat
        /// as a failed connection.
        /// </summary>
        private int GetStatus()
        {
            try
            {
                return client.GetStatus(JobGuId);
            }
            catch
            {
                return 0;
            }
        }
    }
}
