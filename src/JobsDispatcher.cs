/*
 * Builds a queue of Jobs keyed by input path from a file, folder, wildcard or list file in
 * CreateJobs, then runs them. Start reads the last job ID from the registry, starts a
 * connection-check thread and calls CollectFiles, which runs NumThreads workers and saves the ID
 * back once they all exit. Each worker takes an idle job, runs one step, and then either removes
 * it and copies its log records into errors, or puts it back with a retry delay. ShouldStop is the
 * shared stop signal. CreateJobs must run before Start, because workers stop as soon as they find
 * the queue empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Globalization;
using Microsoft.Win32;
using AutoOCRCSCL.Properties;

namespace AutoOCRCSCL
{
    public class JobsDispatcher
    {
        delegate string[] GetJobGuidsSyncDelegate();
        #region input fields

        /// <summary>
        /// Set by a worker that finds no jobs left and by the connection thread when the server
        /// stops answering; every worker loop and the connection loop check it.
        /// </summary>
        public bool ShouldStop = false;

        /// <summary>
        /// Extensions accepted for a single-file input; filters below holds the matching search
        /// patterns, one folder search each.
        /// </summary>
        List<string> allowedExts = new List<string> { "pdf", "tif", "tiff", "jpg", "jpeg", "png", "bmp", "gif" };
        string[] filters = new string[] { "*.pdf", "*.tif", "*.tiff", "*.jpg", "*.jpeg", "*.png", "*.bmp", "*.gif" };

        private int _numThreads;
        /// <summary>
        /// A zero or negative setting reads as one worker thread.
        /// </summary>
        public int NumThreads
        {
            get
            {
                if (_numThreads > 0)
                    return _numThreads; else
                    return 1;
            }
            set
            {
                _numThreads = value;
            }
        }
        private int _processingTimeout;
        /// <summary>
        /// Handed to each job as its number of one-second status polls; zero or negative gives 120.
        /// </summary>
        public int ProcessingTimeout
        {
            get
            {
                if (_processingTimeout > 0)
                    return _processingTimeout; else
                    return 120;
            }
            set
            {
                _processingTimeout = value;
            }
        }
        #endregion

        /// <summary>
        /// Keyed by input path and always accessed under lock(jobs). A second job for the same path
        /// resets the existing one instead of being added.
        /// </summary>
        Dictionary<string, Job> jobs = new Dictionary<string, Job>();
        public List<ErrorRecord> errors = new List<ErrorRecord>();
        /// <summary>
        /// Stays 0 unless something fails or a job reports its own code; -1 wins over any other
        /// value.
        /// </summary>
        public int ExitStatusCode = 0;

        private class JobStatusData
        {
            public string Status { get; set; }
            public string Error { get; set; }
        }

        private void AddRecordToLog(int typeMessage, string errorKeyword, string shortText,
            string inFile, string profile, string errorMessage, string action, string endFolder = "")
        {
            lock (errors)
            {
                ErrorRecord newError = new ErrorRecord()
                {
                    TypeMessage = typeMessage,
                    DateTime = DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    ErrorKeyword = errorKeyword, 
                    InFilePath = inFile,
                    Profile = profile,
                    ShortText = shortText,
                    ErrorMessage = errorMessage,
                    Action = action,
                    EndFolderPath = endFolder
                };
                errors.Add(newError);
            }
        }
        /// <summary>
        /// When addJobError is set, the job's Error text is first added as a record in the job's
        /// own list. Then all of the job's records are copied here. Both callers remove the job
        /// right after, so its records are copied only once.
        /// </summary>
        private void AddError(Job job, bool addJobError)
        {
            if (addJobError)
            {
                ErrorRecord newError = new ErrorRecord()
                {
                    TypeMessage = 1,
                    DateTime = DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    ErrorKeyword = "ERROR",
                    InFilePath = job.InputFile,
                    ID = job.Id,
                    Profile = job.Profile,
                    ErrorMessage = job.Error,
                    EndFolderPath = "",
                    Action = ""
                };
                lock (job.Errors)
                    job.Errors.Add(newError);
            }
            foreach (ErrorRecord error in job.Errors)
                lock (errors)
                    errors.Add(error);
        }
        /// <summary>
        /// Checking and setting Working inside the lock stops two workers from taking the same job.
        /// Returns null when every job is busy, waiting for its retry time or out of attempts.
        /// </summary>
        internal Job GetNextJob()
        {
            lock (jobs)
            {
                foreach (Job job in jobs.Values)
                    if (!job.Working)
                        if (job.CountAttempts > 0 && job.AllowedStartTime <= DateTime.Now || job.CountAttempts == 0)
                            if (job.CountAttempts < job.MaxAttempts)
                            {
                                // A job without an ID takes the current ProcessId.Id.
                                if (job.Id == 0)
                                    job.Id = ProcessId.Id;
                                job.Working = true;
                                return job;
                            }
            }
            return null;
        }
        /// <summary>
        /// A temp folder that cannot be deleted is ignored; the job is still removed by its input
        /// path.
        /// </summary>
        internal void RemoveJob(Job job)
        {
            lock (jobs)
            {
                if (Directory.Exists(job.TempFolder))
                    try
                    {
                        Directory.Delete(job.TempFolder, true);
                    }
                    catch { ;}

                jobs.Remove(job.InputFile);
            }
        }

        /// <summary>
        /// The connection check thread starts before CollectFiles, which blocks until every worker
        /// has exited, so a server lost during processing stops the workers.
        /// </summary>
        public void Start()
        {
            // LastJobID defaults to 1 when the value is missing.
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(Resources.RegistryKey + Resources.AppName))
            {
                if (regKey != null)
                {
                    ProcessId.Id = Convert.ToInt32(regKey.GetValue("LastJobID", 1));
                }
            }
            // The new thread copies the caller's cultures, so its log timestamps are formatted the
            // same way as the caller's.
            new Thread(TestingConnection)
            {
                CurrentCulture = Thread.CurrentThread.CurrentCulture,
                CurrentUICulture = Thread.CurrentThread.CurrentUICulture
            }.Start();

            CollectFiles();
        }
        private void TestingConnection()
        {
             // Checks every 5 s. The first failure stops all workers, logs the error and forces
             // exit code -1. When ShouldStop is set elsewhere, this loop ends within one sleep.
             while (!ShouldStop)
                if (!IsConnect()) {
                    ShouldStop = true;
                    AddRecordToLog(1, "ERROR", "", "", "", Resources.ConnectionFalied, "");
                    ExitStatusCode = -1;
                    break;
                }
                else Thread.Sleep(5000);
        }
        /// <summary>
        /// метод повертає true, якщо зєднання встановлено
        /// </summary>
        protected bool IsConnect()
        {
            //Перевірка зєднання: 
            try
            {
                // Any exception from the version call counts as no connection.
                Job.client.GetServerVersion();
                return true;
            }
            catch
            {
                return false; 
            }
        }
        private void CollectFiles()
        {
            //generate threads for download results
            Thread[] threadForDownload = new Thread[NumThreads];
            // Workers start together and share the jobs dictionary through its lock.
            for (int i = 0; i < NumThreads; i++)
            {
                threadForDownload[i] = new Thread(ProcessJobs)
                {
                    CurrentCulture = Thread.CurrentThread.CurrentCulture,
                    CurrentUICulture = Thread.CurrentThread.CurrentUICulture
                };
                threadForDownload[i].Start();
            }
            //waiting forced finishing processing or all threads finishing
            while (true)
            {
                // Polls every 500 ms until no worker is alive; workers end when ShouldStop is set
                // or the queue empties.
                bool finish = true;
                for (int i = 0; i < NumThreads; i++)
                    if (threadForDownload[i].IsAlive)
                    {
                        finish = false;
                        break;
                    }
                if (finish) break;
                Thread.Sleep(500);
            }

            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(Resources.RegistryKey + Resources.AppName))
            {
                // Saves ProcessId.Id after the workers stop, so the next Start reads it back.
                regKey.SetValue("LastJobID", ProcessId.Id);
            }
        }
        public void CreateJobs(string sourceFilePath, string destinationFilePath, string profile, bool processSubfolders
            , bool delInFile, string errorFolder, bool skipLockedFile)
        {
            string inPath = sourceFilePath;
            string outPath = destinationFilePath;
            // Every job created here gets exactly one attempt and a 5 s retry delay.
            int maxAttempts = 1;
            int waitingTime = 5;

            List<Job> tempJobsList = new List<Job>();
            string fileExt = string.Empty;
            try
            {
                // If GetExtension throws on an invalid path, fileExt stays empty after the error
                // is logged, so the path then goes down the folder branch below.
                fileExt = Path.GetExtension(inPath);
            }
            catch
            {
                AddRecordToLog(1, "ERROR", "", "", profile, Resources.ParameterSRC, "");
                ExitStatusCode = -1;
            }
            // Empty extension (a folder), an accepted extension, or ".*" goes to AddJobs; ".txt"
            // is read as a list of inputs, one per line.
            if (fileExt.ToUpper() == "" || allowedExts.Contains(fileExt.ToLower().Trim(new char[] { '.' })) | fileExt == ".*")
            {
                AddJobs(ref tempJobsList, fileExt, inPath, delInFile, outPath, processSubfolders, errorFolder, maxAttempts, waitingTime, profile, skipLockedFile);
            }
            else if (fileExt.ToUpper() == ".TXT")
            {
                if (System.IO.File.Exists(inPath))
                {
                    try
                    {
                        foreach (string path in System.IO.File.ReadLines(inPath))
                        {
                            if (!string.IsNullOrWhiteSpace(path))
                            {
                                if (path.Contains(';'))
                                {
                                    // A line with ";" but only one non-empty part has no output.
                                    string[] paths = path.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                    // Each line sets inPath and outPath for its own AddJobs call
                                    // only; the values are overwritten on the next line.
                                    inPath = paths[0];
                                    outPath = paths.Length > 1 ? paths[1] : "";
                                    fileExt = Path.GetExtension(inPath);
                                    AddJobs(ref tempJobsList, fileExt, inPath, delInFile, outPath, processSubfolders, errorFolder, maxAttempts, waitingTime, profile, skipLockedFile);
                                }
                                else
                                {
                                    fileExt = Path.GetExtension(path);
                                    AddJobs(ref tempJobsList, fileExt, path, delInFile, "", processSubfolders, errorFolder, maxAttempts, waitingTime, profile, skipLockedFile);
                                }
                            }
                        }
                    }
                    catch
                    {
                        AddRecordToLog(1, "ERROR", "", "", profile, Resources.ParameterSRC, "");
                        ExitStatusCode = -1;
                    }
                }
                else
                {
                    AddRecordToLog(1, "ERROR", "", inPath, profile, Resources.FileNotExist, "");
                    ExitStatusCode = -1;
                }
            }
            else
            {
                AddRecordToLog(1, "ERROR", "", inPath, profile, Resources.ParameterSRC, "");
                ExitStatusCode = -1;
            }
            // Jobs join the shared dictionary only after the whole input has been scanned. On a
            // duplicate path, Error is cleared before CountAttempts is reset, because the Error
            // setter raises the count; the reverse order would leave it at 1.
            foreach (Job job in tempJobsList)
                lock (jobs)
                    try
                    {
                        jobs.Add(job.InputFile, job);
                    }
                    catch (ArgumentException)
                    {
                        jobs[job.InputFile].Error = "";
                        jobs[job.InputFile].CountAttempts = 0;
                        jobs[job.InputFile].Status = Job.jobStatus.collected;
                    }
        }

        private void AddJobs(ref List<Job> tempListFiles, string ext, string inPath, bool delInFile, string outPath, bool processSubfolders,
            string errorFolder, int maxAttempts, int waitingTime, string profile, bool skipLockedFile)
        {
            // Becomes the job's NewFileName; empty keeps the computed output name.
            string ExportFileName = string.Empty;
            bool isWildcard = false;
            if (inPath.Contains('*') || inPath.Contains('?')) isWildcard = true;

            // A single accepted file. For C:\in\a.tif, an empty output gives C:\in\a.pdf, and
            // output D:\out gives D:\out\a.pdf with "a.pdf" as the export name.
            if (allowedExts.Contains(ext.ToLower().Trim(new char[] { '.' })) && !isWildcard)
            {
                if (string.IsNullOrWhiteSpace(outPath))
                    outPath = Path.ChangeExtension(inPath, ".pdf");
                else
                {
                    // An output that does not end in .pdf or .{origext} is treated as a folder,
                    // and the input name with a .pdf extension is appended to it.
                    if (!(Path.GetExtension(outPath).ToLower() == ".pdf") &&
                        (Path.GetExtension(outPath).ToLower() != ".{origext}"))
                        outPath = Path.Combine(outPath, Path.GetFileNameWithoutExtension(inPath) + ".pdf");
                    if (!(outPath.Contains('*') || outPath.Contains('?')))
                        ExportFileName = Path.GetFileName(outPath);
                }
                // A wildcard output name ("*.pdf") gives the input's name with a .pdf extension.
                if (outPath.Contains('*') || outPath.Contains('?'))
                    outPath = Path.Combine(Path.GetDirectoryName(outPath), Path.GetFileNameWithoutExtension(inPath) + ".pdf");

                // Inputs with a lock marker from an earlier run are logged and left out.
                if (!System.IO.File.Exists(Path.Combine(Path.GetDirectoryName(inPath), Path.GetFileName(inPath) + ".lock")))
                {
                    Job newJob = new Job(inPath, delInFile, outPath, errorFolder, profile, maxAttempts, waitingTime, ProcessingTimeout, skipLockedFile, ExportFileName);
                    try
                    {
                        tempListFiles.Add(newJob);
                    }
                    catch { ;}
                }
                else
                {
                    AddRecordToLog(1, "ERROR", Resources.LockIsExist, inPath, profile, "", Resources.FileIsSkipped);
                    return;
                }
            }
            else if (ext.ToUpper() == "" | isWildcard)
            {
                // An output with an extension is split into a folder and a name template. A name
                // with wildcards ("*.pdf") is no template, so each result keeps its input's name.
                if (!string.IsNullOrWhiteSpace(Path.GetExtension(outPath)))
                {
                    if (!(outPath.Contains('*') || outPath.Contains('?')))
                        ExportFileName = Path.GetFileName(outPath);
                    // From here on outPath is only a folder: "D:\out\{origname}.pdf" leaves
                    // "{origname}.pdf" as the name template and D:\out as the folder.
                    outPath = Path.GetDirectoryName(outPath);
                }

                // A wildcard's pattern is used for this call alone, so later calls on this
                // dispatcher still search with the defaults.
                foreach (string filter in isWildcard ? new string[] { Path.GetFileName(inPath) } : filters)
                    AddFilesToList(ref tempListFiles, inPath, delInFile, outPath, processSubfolders, errorFolder, maxAttempts,
                        waitingTime, profile, filter, skipLockedFile, isWildcard, ExportFileName);
            }
        }
        private void AddFilesToList(ref List<Job> list, string inFolder, bool delInFile, string outFolder, bool subfolders,
            string errorFolder, int maxAttempts, int waitingTime, string profile, string filter, bool skipLockedFile,
            bool isWildcard, string newFileName)
        {
            // A search that throws leaves files null, so that filter adds no jobs and logs
            // nothing.
            string[] files = null;
            // A wildcard is searched in its pattern's folder, which is also what the subfolder
            // mirror replaces with the output folder.
            string searchFolder = null;
            
            try
            {
                searchFolder = isWildcard ? Path.GetDirectoryName(inFolder) : inFolder;
                files = Directory.GetFiles(searchFolder, filter, subfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            }
            catch { ;}
            if (files != null) foreach (string file in files)
            {
                // With no output folder, results go beside each input. With subfolders, the
                // input's path below the search folder is mirrored: C:\in\sub\x.png searched from
                // C:\in with output D:\out goes to D:\out\sub. The string replace is
                // case-sensitive.
                string ExportFolder = outFolder;
                if (string.IsNullOrWhiteSpace(outFolder))
                    ExportFolder = Path.GetDirectoryName(file);
                else
                    if (subfolders) ExportFolder = Path.GetDirectoryName(file.Replace(searchFolder, outFolder));
                // The result name is always the input name with .pdf; a non-empty newFileName
                // replaces it at download time.
                string outFile = Path.GetFileNameWithoutExtension(file) + ".pdf";

                if (!System.IO.File.Exists(Path.Combine(Path.GetDirectoryName(file), Path.GetFileName(file) + ".lock")))
                {
                    Job newJob = new Job(file, delInFile, Path.Combine(ExportFolder, outFile), errorFolder, profile, maxAttempts, waitingTime, ProcessingTimeout, skipLockedFile, newFileName);
                    try
                    {
                        list.Add(newJob);
                    }
                    catch { ;}
                }
                else
                {
                    AddRecordToLog(1, "ERROR", Resources.LockIsExist, file, profile, "", Resources.FileIsSkipped);
                }
            }
        }

        /// <summary>
        /// Each worker loops until ShouldStop is set. With no job available but the queue not
        /// empty, it loops again at once without sleeping.
        /// </summary>
        private void ProcessJobs()
        {
            while (!ShouldStop)
            {
                Job job = GetNextJob();

                if (job == null)
                {
                    lock (jobs)
                    {
                        if (jobs.Count == 0)
                        {
                            ShouldStop = true;
                            break;
                        }
                    }
                    continue;
                }
                
                job.ProcessOneStep();
                // A stopped job forces the overall code to -1.
                if (job.Status == Job.jobStatus.stopped) ExitStatusCode = -1;
                if (job.Status == Job.jobStatus.stopped || job.Status == Job.jobStatus.finished)
                {
                    // A job's -1 always wins. Any other job code, such as 1 for a skipped locked
                    // file, is stored only while the overall code is still 0.
                    if (job.ExitStatusCode == -1) ExitStatusCode = -1;
                    else Interlocked.CompareExchange(ref ExitStatusCode, job.ExitStatusCode, 0);
                    // Only stopped jobs need their Error turned into a record; finished jobs have
                    // already logged their own records.
                    AddError(job, job.Status == Job.jobStatus.stopped);
                    RemoveJob(job);
                }
                else
                {
                    // A job that has used all its attempts is dropped with exit code -1, and its
                    // last error is recorded if it has one.
                    if (job.CountAttempts >= job.MaxAttempts)
                    {
                        ExitStatusCode = -1;
                        if (!string.IsNullOrWhiteSpace(job.Error))
                            AddError(job, true);
                        RemoveJob(job);
                    }
                    else if (job.CountAttempts < job.MaxAttempts)
                    {
                        // The retry time is set before Working is cleared, so no worker can pick
                        // the job up before its delay is in place.
                        lock (jobs)
                        {
                            jobs[job.InputFile].AllowedStartTime = DateTime.Now.AddSeconds(job.WaitingTime);
                            jobs[job.InputFile].CountAttempts = job.CountAttempts;
                        }
                        job.Working = false;
                    }
                    job = null;
                }
            }
        }
    }
}
