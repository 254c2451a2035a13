/*
 * Shared base for the end-to-end tests. Each instance creates its own temporary folder and clears
 * the program's registry key, and Dispose stops the service, deletes the folder and clears the key
 * again. A test starts a Python OCR service over HTTPS on a free port, writes its address to the
 * registry, then launches the built executable under Mono and inspects exit codes, log lines,
 * extracted PDF text and files on disk. Helpers draw test images, read message text from the
 * executable's own resources, and encrypt values in the format the program decrypts.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoOCRCSCL.Tests
{
    /// <summary>
    /// Each test gets its own folder and a fresh registry key; it starts the built exe as a user
    /// would, and the stand-in service from stubs/ on a free localhost port.
    /// </summary>
    public abstract class Harness : IDisposable
    {
        protected const int Failed = 255; // exit code -1 as Mono reports it
        const string Key = @"Software\GalviVel\AutoOCR-CS-CL";
        /// <summary>
        /// Climbs from the test output folder to the first directory that contains a stubs folder
        /// and treats it as the repository root.
        /// </summary>
        static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        static readonly string Exe = Path.Combine(Root, "src", "bin", "Release", "net48", "AutoOCRCSCL.exe");
        /// <summary>
        /// Message text is taken from the executable itself, so log checks follow the program's own
        /// wording in the test process's UI culture.
        /// </summary>
        static readonly ResourceManager Messages = new ResourceManager("AutoOCRCSCL.Properties.Resources", Assembly.LoadFrom(Exe));
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh GUID folder.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "autoocr-test-" + Guid.NewGuid().ToString("N"));
        protected readonly string Log;
        Process service;

        protected Harness()
        {
            // Passing false makes a missing key no error, so the very first test also starts
            // clean.
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            Directory.CreateDirectory(Dir);
            Log = Path.Combine(Dir, "run.log");
        }

        public void Dispose()
        {
            StopService();
            Directory.Delete(Dir, true);
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
        }

        static string FindRoot(string dir)
        {
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        protected static string Text(string name) => Messages.GetString(name);

        protected static void Set(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
                key.SetValue(name, value);
        }

        protected static object Get(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
                return key.GetValue(name);
        }

        /// <summary>
        /// Port 0 lets the OS choose an unused port. The listener is closed before returning, so
        /// the number is only known to have been free a moment ago.
        /// </summary>
        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        protected void StartService(params string[] options) => StartService(true, options);

        /// <summary>
        /// Starts the stand-in, makes Mono's store of the (temporary) HOME trust its certificate
        /// unless told not to, and points the registry's ServiceURL at it.
        /// </summary>
        protected void StartService(bool trusted, params string[] options)
        {
            int port = FreePort();
            string cert = Path.Combine(Dir, "service.pem");
            // The arguments are quoted and joined into one command line. cert-sync later reads the
            // certificate from the same path.
            service = Process.Start(new ProcessStartInfo("python3", string.Join(" ",
                new[] { Path.Combine(Root, "stubs", "ocr_service.py"), "--port", port.ToString(), "--cert", cert }.Concat(options).Select(Quote)))
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the service's first output line, so it is listening before anything
            // connects; any other first line fails the test.
            Assert.StartsWith("listening", service.StandardOutput.ReadLine());
            if (trusted)
                Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user " + Quote(cert)) { UseShellExecute = false }).WaitForExit();
            // Tests hand the service address to the program only through this registry value.
            Set("ServiceURL", "https://localhost:" + port + "/AutoOCRService2/");
        }

        protected void StopService()
        {
            // Does nothing when no service was started or it has already exited, so both a test
            // and Dispose can call it.
            if (service != null && !service.HasExited)
            {
                service.Kill();
                service.WaitForExit();
            }
        }

        static string Quote(string arg) => "\"" + arg + "\"";

        protected static Process Start(params string[] args)
        {
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Exe }.Concat(args).Select(Quote))) { UseShellExecute = false };
            // MONO_IOMAP=all asks Mono to map path case and backslashes when it resolves file
            // names.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        protected static int Run(params string[] args) => Wait(Start(args));

        protected static int Wait(Process run)
        {
            // A run gets 300000 ms, five minutes. After that it is killed, and the caller receives
            // the killed process's exit code.
            if (!run.WaitForExit(300000))
                run.Kill();
            run.WaitForExit();
            return run.ExitCode;
        }

        /// <summary>
        /// A missing log yields an empty array, so assertions fail on content rather than on a file
        /// error.
        /// </summary>
        protected string[] LogLines(string log = null) => File.Exists(log ?? Log) ? File.ReadAllLines(log ?? Log) : new string[0];

        /// <summary>The log lines that have the named message as a field, alone or before ". reason".</summary>
        protected string[] Logged(string name, string log = null) =>
            LogLines(log).Where(l => l.Split(';').Any(f => f == Text(name) || f.StartsWith(Text(name) + ". "))).ToArray();

        /// <summary>Draws the words on a white page and saves it under the test folder.</summary>
        protected string Image(string name, string words, ImageFormat format = null)
        {
            // Parent folders are created first, so names such as in/sub/low.png work.
            string path = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var page = new Bitmap(1400, 300))
            {
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    g.DrawString(words, new Font(FontFamily.GenericSansSerif, 48), Brushes.Black, 20, 100);
                }
                // A null format saves PNG whatever extension the name has.
                page.Save(path, format ?? ImageFormat.Png);
            }
            return path;
        }

        protected static string PdfText(string pdf)
        {
            // Fails with the missing path in the message before pdftotext is started.
            Assert.True(File.Exists(pdf), pdf + " is missing");
            // '-' sends the text to standard output. It is read to the end before the wait so that
            // a full pipe cannot block the child.
            using (Process p = Process.Start(new ProcessStartInfo("pdftotext", Quote(pdf) + " -") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        /// <summary>
        /// chattr's exit status is not checked.
        /// </summary>
        protected static void Chattr(string flag, string path) =>
            Process.Start(new ProcessStartInfo("chattr", flag + " " + Quote(path)) { UseShellExecute = false }).WaitForExit();

        /// <summary>Stores a value the way the program's StringCipher.Decrypt reads it.</summary>
        protected static string Encrypt(string plain, string passPhrase = "<string-cipher-passphrase>")
        {
            // The sizes and the iteration count match StringCipher's constants: 32-byte salt,
            // 16-byte IV, 1000 iterations and a 32-byte key.
            byte[] salt = new byte[32], iv = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
                random.GetBytes(iv);
            }
            using (var key = new Rfc2898DeriveBytes(passPhrase, salt, 1000))
            using (var aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key.GetBytes(32), iv))
            {
                byte[] data = Encoding.UTF8.GetBytes(plain);
                // Aes.Create defaults to CBC with PKCS7 padding, the mode Decrypt sets. The output
                // holds the salt, the IV and the ciphertext, in that order.
                return Convert.ToBase64String(salt.Concat(iv).Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
            }
        }

        protected static void WaitFor(Func<bool> condition)
        {
            // Polls every 200 ms for up to 120 seconds and returns either way, so callers must
            // assert the outcome themselves.
            DateTime until = DateTime.Now.AddSeconds(120);
            while (!condition() && DateTime.Now < until)
                Thread.Sleep(200);
        }
    }
}
