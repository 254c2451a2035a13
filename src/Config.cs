/*
 * Reads a command-line OCR client's settings from the current user's registry, turns "/name=value"
 * arguments into paths and flags, connects a shared service client, and runs a batch of jobs
 * through a JobsDispatcher. The constructor must run first: it loads registry defaults, calls
 * InitClient, then calls Parser, so arguments override the registry values. Start fetches the
 * engine settings from the service and picks a profile. It checks that a source path and a profile
 * exist, hands the work to the dispatcher and sets ExitStatusCode. Error records from this class
 * and from the dispatcher are gathered and written, one semicolon-separated line each, to a log
 * file when one was given.
 */
using System.Threading;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace AutoOCRCSCL
{
    /// <summary>
    /// Hands out increasing ids: each read returns the current value and then advances it, so
    /// starting from 1 the first read gives 1 and the second gives 2.
    /// </summary>
    public static class ProcessId
    {
        private static Int32 _id = 1;

        public static Int32 Id
        {
            get
            {
                // The value is captured before the increment, so after setting Id to N the next
                // read returns N.
                var currentId = _id;
                _id++;
                return currentId;
            }
            set
            {
                _id = value;
            }
        }
    }

    /// <summary>
    /// One log entry. When it is written, its fields are joined in the order that FullDescription
    /// defines, not in declaration order.
    /// </summary>
    public class ErrorRecord
    {
        public int TypeMessage { get; set; } // 1 - ERROR, 2-INFORMATION
        public string DateTime { get; set; }
        public string ErrorKeyword { get; set; }
        public string ShortText { get; set; }
        public string InFilePath { get; set; }
        public int ID { get; set; }
        public string Profile { get; set; }
        public string ErrorMessage { get; set; }
        public string Action { get; set; }
        public string EndFolderPath { get; set; }

        /// <summary>
        /// Joins date, id, keyword, short text, message, action, input path, end folder and
        /// profile, each followed by a semicolon. The id appears as "#id" only when it is positive.
        /// For example, with ID 0 and keyword ERROR the line begins "[date];;ERROR;".
        /// </summary>
        public string FullDescription
        {
            get
            {
                return "[" + DateTime + "];" + (ID > 0 ? ("#" + ID.ToString()) : "") + ";" + ErrorKeyword + ";" + ShortText + ";" + ErrorMessage + ";" + Action + ";" + InFilePath + ";" + EndFolderPath + ";" + Profile + ";";
            }
        }
    }

    /// <summary>
    /// Holds the settings for one command-line run and drives the run from argument parsing through
    /// job dispatch to log output.
    /// </summary>
    internal class AutoOCRHelper
    {
        readonly string AppName = Properties.Resources.AppName;
        /// <summary>
        /// Static, so every instance shares one service client; InitClient creates it only while it
        /// is still null.
        /// </summary>
        internal static ServiceReference1.AutoOCRService2Client client;

        private string _sourceFilePath;        
        private string _destinationFilePath;
        private string _profile;
        private string _errorsFolder;        
        private string _logFilePath;
        private string _userInterfaceLanguage;
        private bool _processSubfolders;
        /// <summary>
        /// Set by Start; on success it takes the dispatcher's own exit code.
        /// </summary>
        public int ExitStatusCode = 0; // 0 OK, -1 Error

        /// <summary>
        /// Cleared and refilled on each Start call from the service's settings collection.
        /// </summary>
        List<ServiceReference1.EngineSettings> engineSettings = new List<ServiceReference1.EngineSettings>();
        JobsDispatcher jobs = new JobsDispatcher();
        /// <summary>
        /// Guarded by a lock in both AddRecordToLog and SaveToLog, so adding records and writing
        /// them out do not overlap.
        /// </summary>
        List<ErrorRecord> errors = new List<ErrorRecord>();
        bool _deleteInFile = false;
        /// <summary>
        /// Stays true unless a "/locked=wait" argument turns it off.
        /// </summary>
        bool _skipLockedFile = true;

        public AutoOCRHelper(string[] parameters)
        {
            // The callback is process-wide, so every HTTPS connection, not only the service's,
            // accepts a certificate only when validation reports no policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertValidation);

            // CreateSubKey opens the key or creates it, so reads also work on a first run; each
            // missing value falls back to the default given in its GetValue call.
            using (Microsoft.Win32.RegistryKey sk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + AppName))
            {
                //default value
                ServiceUrl = sk.GetValue("ServiceURL", "https://localhost:8001/AutoOCRService2/") as string;

                User = sk.GetValue("user", "admin") as string;

                // A stored password is kept encrypted and is decrypted with StringCipher; when
                // none is stored, a built-in default is used.
                string enc = sk.GetValue("password", "") as string;
                if (!string.IsNullOrEmpty(enc))
                    Password = StringCipher.Decrypt(enc, "<string-cipher-passphrase>");
                else
                    Password = "autoocr";

                // Convert.ToInt32 accepts the registry value whether it was stored as a number or
                // as a string.
                MaxThreads = Convert.ToInt32(sk.GetValue("MaxThreads", 5));
                ProcessingTimeout = Convert.ToInt32(sk.GetValue("ProcessingTimeout", 120));

                // When the value is absent, the default is a boxed int, so the "as string" cast
                // yields null.
                _userInterfaceLanguage = sk.GetValue("language", 0) as string;
                _profile = sk.GetValue("last-profile", string.Empty) as string;
                _skipLockedFile = true;
            }

            // Runs before Parser, so the client is built from the registry's URL and credentials,
            // which no argument can change.
            InitClient(ServiceUrl, User, Password);
            // The empty string passes through the setter unchanged, so the destination stays
            // empty. The log setter ignores empty input, so the log path stays unset.
            DestinationFilePath = "";
            LogFilePath = "";
            // Overwrite is static, so this reset affects every instance.
            Overwrite = _processSubfolders = false;

            // Parsing comes last so that argument values replace the registry defaults loaded
            // above.
            Parser(parameters);
        }

        public void Start()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertValidation);

            // The dispatcher's thread count and timeout come only from the registry values read in
            // the constructor.
            jobs.NumThreads = MaxThreads;
            jobs.ProcessingTimeout = ProcessingTimeout;
            this.engineSettings.Clear();

            try
            {
                // A connection failure here throws and is handled by the catch below, which logs
                // it and sets the exit code to -1.
                ServiceReference1.EngineSettings[] arr = client.GetSettingsCollection();

                if (arr != null)
                {
                    foreach (ServiceReference1.EngineSettings s in arr)
                    {
                        engineSettings.Add(s);
                    }

                    // When neither the registry nor the arguments gave a profile, the first engine
                    // setting's name is used; if the service returned no settings, the profile
                    // stays empty and the check below fails.
                    if (String.IsNullOrWhiteSpace(Profile))
                        if (engineSettings.Count > 0)
                            Profile = engineSettings.FirstOrDefault().SettingsName;

                    // The source is checked before the profile, so at most one missing-parameter
                    // error is logged per run.
                    if (String.IsNullOrWhiteSpace(SourceFilePath))
                    {
                        AddRecordToLog(1, "ERROR", "", "", Profile, Properties.Resources.ParameterSRC, Properties.Resources.CLStopped, "");
                        ExitStatusCode = -1;
                    }
                    else if (String.IsNullOrWhiteSpace(Profile))
                    {
                        AddRecordToLog(1, "ERROR", "", "", Profile, Properties.Resources.ParameterCONFIG, Properties.Resources.CLStopped, "");
                        ExitStatusCode = -1;
                    }
                    else
                    {
                        // The jobs are created, then started. ExitStatusCode is read after Start
                        // returns.
                        jobs.CreateJobs(SourceFilePath, DestinationFilePath, Profile, _processSubfolders, _deleteInFile, ErrorsFolder, _skipLockedFile);
                        jobs.Start();
                        ExitStatusCode = jobs.ExitStatusCode;
                    }
                }
                else
                {
                    // A null settings array is treated like a failed connection.
                    AddRecordToLog(1, "ERROR", "", "", Profile, Properties.Resources.ConnectionFalied, Properties.Resources.CLStopped, "");
                    ExitStatusCode = -1;
                }
            }
            catch (Exception ex)
            {
                AddRecordToLog(1, "ERROR", "", "", Profile, Properties.Resources.ConnectionFalied + ". " + ex.Message, Properties.Resources.CLStopped, "");
                ExitStatusCode = -1;
            }

            // Without a log path, collected records are never written. A write failure only
            // changes the exit code to -1.
            if (!String.IsNullOrWhiteSpace(LogFilePath))
                try
                {
                    SaveToLog();
                }
                catch
                {
                    ExitStatusCode = -1;
                }
        }

        /// <summary>
        /// Builds a record stamped with the current time in the current culture. ID is left at 0,
        /// so FullDescription prints an empty id field.
        /// </summary>
        private void AddRecordToLog(int typeMessage, string errorKeyword, string shortText, string inFile, string profile, string errorMessage, string action, string endFolder)
        {
            lock (errors)
            {
                var err = new ErrorRecord()
                {
                    TypeMessage = typeMessage,
                    DateTime = System.DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    ErrorKeyword = errorKeyword,
                    InFilePath = inFile,
                    Profile = profile,
                    ShortText = shortText,
                    ErrorMessage = errorMessage,
                    Action = action,
                    EndFolderPath = endFolder
                };
                errors.Add(err);
            }
        }

        /// <summary>
        /// Copies the dispatcher's records into the local list under the dispatcher's lock. It then
        /// ensures the log directory exists and either appends to the file or creates it.
        /// </summary>
        void SaveToLog()
        {
            lock (jobs.errors)
            { //propagate errors 
                errors.AddRange(jobs.errors);
            }

            string logFileDir = System.IO.Path.GetDirectoryName(LogFilePath);
            // GetDirectoryName returns an empty string for a bare file name; in that case no
            // directory is created and the file goes to the current directory.
            if (!string.IsNullOrEmpty(logFileDir) && !Directory.Exists(logFileDir))
                Directory.CreateDirectory(logFileDir);

            // An existing file is appended to. Exceptions from this branch reach Start's catch,
            // while the create branch below catches its own.
            if (File.Exists(LogFilePath))
            {
                using (var logFile = new StreamWriter(new FileStream(LogFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write)))
                {
                    lock (errors)
                    {
                        foreach (var item in errors)
                            logFile.WriteLine(item.FullDescription);
                    }
                    logFile.Close();
                }
            }
            else
            {
                try
                {
                    using (var logFile = new StreamWriter(new FileStream(LogFilePath, FileMode.Create, FileAccess.Write)))
                    {
                        lock (errors)
                        {
                            foreach (var item in errors)
                                logFile.WriteLine(item.FullDescription);
                        }
                        logFile.Close();
                    }
                }
                catch { ExitStatusCode = -1; }
            }
        }

        /// <summary>
        /// Filled only from the registry in the constructor; no argument sets them.
        /// </summary>
        private string ServiceUrl { get; set; }
        private string User { get; set; }
        private string Password { get; set; }

        private int MaxThreads { get; set; }
        private int ProcessingTimeout { get; set; }

        public string SourceFilePath
        {
            get { return _sourceFilePath; }
            set
            {
                // Strips "/src=" and quotes. A value with no colon or path separator is taken as a
                // file name in the current directory, and ".PDF" is added when it has no
                // extension: "scan" becomes "<cwd>\scan.PDF", "scan.tif" becomes "<cwd>\scan.tif",
                // and "C:\in" is kept as is.
                string d = GetParameterValue(value, "src", false);

                if (!d.Contains(":") && !d.Contains("/") && !d.Contains("\\"))
                {
                    d = CurrentDirectory() + "\\" + d + (System.IO.Path.HasExtension(d) ? "" : ".PDF");
                }
                _sourceFilePath = d;
            }
        }
        public string DestinationFilePath
        {
            get { return _destinationFilePath; }
            set
            {
                string d = GetParameterValue(value, "dst", false);
                // Same rule as the source path, except that an empty value stays empty instead of
                // becoming "<cwd>\.PDF".
                if (!string.IsNullOrWhiteSpace(d) && !d.Contains(":") && !d.Contains("/") && !d.Contains("\\"))
                {
                    d = CurrentDirectory() + "\\" + d + (System.IO.Path.HasExtension(d) ? "" : ".PDF");
                }

                _destinationFilePath = d;
            }
        }
        public string Profile
        {
            set
            {
                string d = GetParameterValue(value, "config", false);

                // Empty values are ignored, so the registry's last profile survives an empty
                // "/config=".
                if (!string.IsNullOrWhiteSpace(d))
                    _profile = d;
            }
            get { return _profile; }
        }
        public string ErrorsFolder
        {
            get {
                // When no folder was set, the registry is read on every call and the result is not
                // stored; a blank registry value falls back to a path built from resources.
                if (string.IsNullOrWhiteSpace(_errorsFolder))
                {
                    using (var sk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + AppName))
                    {
                        string d = sk.GetValue("ErrorsFolder", @"C:\ProgramData\AutoOCR\AutoOCR-CS-CL\error").ToString();
                        if (string.IsNullOrWhiteSpace(d))
                            d = @"C:\ProgramData\" + Properties.Resources.BasicComponent + @"\" + Properties.Resources.AppName + @"\error";
                        return d;
                    }
                }
                else
                {
                    return _errorsFolder;
                }
            }
            set
            {
                string d = value;

                if (!string.IsNullOrWhiteSpace(d))
                {
                    // Removes the "/err=" prefix, then the literal text ["], then any remaining
                    // quotes.
                    d = d.Replace("/err=", string.Empty);
                    d = d.Replace("[\"]", string.Empty);
                    d = d.Replace("\"", string.Empty);
                }

                // A bare folder name is placed under the current directory; unlike file paths, no
                // extension is added.
                if (!string.IsNullOrWhiteSpace(d) && !d.Contains(":") && !d.Contains("/") && !d.Contains("\\"))
                {
                    d = CurrentDirectory() + "\\" + d;
                }

                _errorsFolder = d;
            }
        }
        public string LogFilePath
        {
            get { return _logFilePath; }
            set
            {
                string d = GetParameterValue(value, "log", false);

                // Empty values are ignored, and unlike the source and destination, no
                // current-directory prefix is added here.
                if (!string.IsNullOrWhiteSpace(d))
                    _logFilePath = d;
            }
        }
        public string UserInterfaceLanguage
        {
            get { return _userInterfaceLanguage; }
            set
            {
                // The value is upper-cased, so "/lang=de" becomes "DE" and is stored as "2"; "EN"
                // gives "1", and anything else gives "0" without changing culture.
                string d = GetParameterValue(value, "lang", true);

                if (!string.IsNullOrWhiteSpace(d))
                {
                    if (d == "EN")
                    {
                        _userInterfaceLanguage = "1";
                        try
                        {
                            // The cultures are changed on the current thread only.
                            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                        }
                        catch { }
                    }
                    else if (d == "DE")
                    {
                        _userInterfaceLanguage = "2";
                        try
                        {
                            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
                        }
                        catch { }
                    }
                    else
                        _userInterfaceLanguage = "0";

                    // The choice is saved to the registry, so the next run's constructor reads it
                    // back.
                    using (var sk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + AppName))
                    {
                        sk.SetValue("language", _userInterfaceLanguage);
                    }
                }
            }
        }
        private void SetProcessSubfolders(string str)
        {
            string val = GetParameterValue(str, "subfolders", true);

            // Only the exact upper-cased text "TRUE" enables subfolders; any other value, such as
            // "yes", turns them off.
            _processSubfolders = val == "TRUE";
        }

        internal static bool Overwrite { get; set; }
        private void SetOverwrite(string str)
        {
            // Removes the prefix and the literal texts ["] and [], then upper-cases; only a result
            // of exactly "TRUE" sets Overwrite.
            string val = str.Replace("/overwrite=", string.Empty).Replace("[\"]", string.Empty).Replace("[]", string.Empty).ToUpper();

            Overwrite = val == "TRUE";
        }
        private void SetDeleteInFile(string str)
        {
            string val = str.Replace("/del=", string.Empty).Replace("[\"]", string.Empty).Replace("[]", string.Empty).ToUpper();

            _deleteInFile = val == "TRUE";
        }
        private void SetSkipLockedFile(string str)
        {
            string val = GetParameterValue(str, "locked", true);

            // Any value other than "wait", in any case and including empty, keeps skipping locked
            // files.
            _skipLockedFile = val.ToLower() == "wait" ? false : true;
        }

        /// <summary>
        /// On failure it returns an empty string, so a bare name then becomes a path rooted at the
        /// current drive, such as "\scan.PDF".
        /// </summary>
        private static string CurrentDirectory()
        {
            try
            {
                return System.IO.Directory.GetCurrentDirectory();
            }
            catch { return ""; }
        }

        private static string GetParameterValue(string str, string parameter, bool valueToUpper)
        {
            // Removes every occurrence of the "/parameter=" prefix and every double quote, then
            // upper-cases the rest if asked.
            str = str.Replace("/" + parameter + "=", string.Empty).Replace("\"", string.Empty);
            str = valueToUpper ? str.ToUpper() : str;
            return str;
        }

        /// <summary>
        /// Each argument goes to the first test it matches, in this order; arguments that match no
        /// test are ignored, and a repeated key keeps its last value. The source test matches
        /// "/src" without "=".
        /// </summary>
        private void Parser(IList<string> parameters)
        {
            if (parameters.Count > 0)
            {

                for (int i = 0; i < parameters.Count; i++)
                {
                    string str = parameters[i];

                    if (str.ToLower().Contains("/src"))
                        SourceFilePath = str;
                    else if (str.ToLower().Contains("/dst="))
                        DestinationFilePath = str;
                    else if (str.ToLower().Contains("/config="))
                        Profile = str;
                    else if (str.ToLower().Contains("/log="))
                        LogFilePath = str;
                    else if (str.ToLower().Contains("/lang="))
                        UserInterfaceLanguage = str;
                    else if (str.ToLower().Contains("/subfolders="))
                        SetProcessSubfolders(str);
                    else if (str.ToLower().Contains("/del="))
                        SetDeleteInFile(str);
                    else if (str.ToLower().Contains("/locked="))
                        SetSkipLockedFile(str);
                    else if (str.ToLower().Contains("/err="))
                        ErrorsFolder = str;
                    else if (str.ToLower().Contains("/overwrite="))
                        SetOverwrite(str);

                }
            }
        }

        /// <summary>
        /// Does nothing once a client exists. It uses the SSL endpoint configuration with user-name
        /// credentials unless both user and password are empty, in which case it uses the plain
        /// configuration without credentials.
        /// </summary>
        public static void InitClient(string serviceUrl, string userName, string password)
        {
            try
            {
                if (client == null)
                {
                    string endPointString       = "basicHttpBindingSSL_IAutoOCRService2";
                    bool useCredentials         = true;
                    bool proxyEnabled           = false;
                    bool bypassProxyOnLocal     = false;
                    string proxAddress          = "";
                    // Besides returning the proxy settings, this also sets the process-wide
                    // default web proxy.
                    SetupProxy(out proxyEnabled, out proxAddress, out bypassProxyOnLocal);


                    if (String.IsNullOrEmpty(userName) && String.IsNullOrEmpty(password))
                    {
                        endPointString = "basicHttpBinding_IAutoOCRService2";
                        useCredentials = false;
                    }

                    client = new ServiceReference1.AutoOCRService2Client(endPointString);
                    client.Endpoint.Address = new System.ServiceModel.EndpointAddress(serviceUrl);

                    if (proxyEnabled)
                    {
                        try
                        {
                            System.ServiceModel.BasicHttpBinding bhpb = client.Endpoint.Binding as System.ServiceModel.BasicHttpBinding;
                            if (bhpb != null)
                            {
                                // Because proxyEnabled is true here, this turns off the default
                                // proxy so that the binding uses the explicit address.
                                bhpb.UseDefaultWebProxy = !proxyEnabled;
                                bhpb.ProxyAddress = new Uri(proxAddress);
                                bhpb.BypassProxyOnLocal = bypassProxyOnLocal;
                            }
                        }
                        catch
                        {
                        }
                    }
                    if (useCredentials == true)
                    {
                        client.ClientCredentials.UserName.UserName = userName;
                        client.ClientCredentials.UserName.Password = password;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // On any failure the client is left null and a message box shows the error.
                client = null;
                MessageBoxEx.Show("Initclient:" + ex.Message + "\r\n" + ex.StackTrace, Properties.Resources.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Saves the system's default proxy the first time, so a later call with the proxy disabled
        /// can restore it.
        /// </summary>
        private static System.Net.IWebProxy defaultWebProxy = null;
        private static void SetupProxy(out bool enabled, out string address, out bool bypass)
        {
            if (AutoOCRHelper.defaultWebProxy == null)
            {
                AutoOCRHelper.defaultWebProxy = System.Net.WebRequest.DefaultWebProxy;
            }
            bool useDefaultCredentials = false;
            address = "";
            enabled = false;
            bypass = false;
            string userName = "";
            string password = "";
            MainForm.GetProxySettings(out enabled, out address, out useDefaultCredentials, out userName, out password, out bypass);

            if (enabled)
            {
                // Builds a proxy from the stored settings and makes it the process-wide default
                // while the proxy is enabled.
                System.Net.WebProxy webProxy = new System.Net.WebProxy(address)
                {
                    BypassProxyOnLocal = bypass,
                    UseDefaultCredentials = useDefaultCredentials
                };
                // Explicit credentials are attached only when default credentials are turned off.
                if (!useDefaultCredentials)
                {
                    webProxy.Credentials = new System.Net.NetworkCredential(userName, password);
                }
                System.Net.WebRequest.DefaultWebProxy = webProxy;
            }
            else
            {
                System.Net.WebRequest.DefaultWebProxy = AutoOCRHelper.defaultWebProxy;
            }

        }

        /// <summary>
        /// Accepts the server certificate only when SslPolicyErrors is None; returning false makes
        /// the HTTPS connection fail.
        /// </summary>
        private static bool RemoteCertValidation(object sender,
          System.Security.Cryptography.X509Certificates.X509Certificate certificate,
          System.Security.Cryptography.X509Certificates.X509Chain chain,
          System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
