/*
 * Tests of start-up: connection failures, the required source option, the language option, proxy
 * and password settings in the registry, profile choice, and job numbering across runs. This
 * class's constructor starts no service. Each test either points ServiceURL at a free port with
 * nothing listening or starts the service itself.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace AutoOCRCSCL.Tests
{
    /// <summary>Start, options and registry settings.</summary>
    public class StartTests : Harness
    {
        [Fact]
        public void UnreachableOrUntrustedServiceStopsWithConnectionFailed()
        {
            // Nothing listens on a port FreePort has just released, so the connection is refused.
            Set("ServiceURL", "https://localhost:" + FreePort() + "/AutoOCRService2/");

            Assert.Equal(Failed, Run("/src=" + Image("scan.png", "words"), "/log=" + Log));
            Assert.Contains(LogLines(), l => l.Contains(Text("ConnectionFalied")) && l.Contains(Text("CLStopped")));

            // The service now runs but its certificate is not trusted, so the logged failure must
            // name TrustFailure.
            StartService(false);
            string untrusted = Path.Combine(Dir, "untrusted.log");
            Assert.Equal(Failed, Run("/src=" + Path.Combine(Dir, "scan.png"), "/log=" + untrusted));
            Assert.Contains(LogLines(untrusted), l => l.Contains(Text("ConnectionFalied")) && l.Contains("TrustFailure"));
        }

        [Fact]
        public void MissingSourceStops()
        {
            StartService();

            // With no /src the run exits with -1, and the log names the missing parameter next to
            // the stop message.
            Assert.Equal(Failed, Run("/log=" + Log));
            Assert.Contains(LogLines(), l => l.Contains(Text("ParameterSRC")) && l.Contains(Text("CLStopped")));
        }

        [Fact]
        public void LanguageOptionIsStoredAndSetsTheLogLanguage()
        {
            Set("ServiceURL", "https://localhost:" + FreePort() + "/AutoOCRService2/");

            // The exit code is ignored because the connection fails either way. Only the stored
            // language value and the log's language are checked: DE is stored as "2" and EN as
            // "1".
            Run("/src=" + Path.Combine(Dir, "none.png"), "/lang=DE", "/log=" + Log);
            Assert.Equal("2", Get("language"));
            // The German wording is checked as literal text because Text returns messages in the
            // test process's culture.
            Assert.Contains(LogLines(), l => l.Contains("Die Verbindung zum Server ist fehlgeschlagen") && l.Contains(";Verarbeitung angehalten;"));
            string english = Path.Combine(Dir, "en.log");
            Run("/src=" + Path.Combine(Dir, "none.png"), "/lang=EN", "/log=" + english);
            Assert.Equal("1", Get("language"));
            Assert.Contains(LogLines(english), l => l.Contains(Text("ConnectionFalied")) && l.Contains(Text("CLStopped")));
        }

        [Fact]
        public void ProxyFromTheRegistryIsUsed()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            Set("ProxyEnabled", "True");
            Set("ProxyAddress", "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
            // Mono sends nothing for localhost through a proxy: only the proxy reaches this name.
            Set("ServiceURL", "https://ocr.invalid:" + FreePort() + "/AutoOCRService2/");

            Process run = Start("/src=" + Image("scan.png", "words"), "/log=" + Log);
            // Accepts one connection on the proxy port, reads only its first line and closes it,
            // so the run fails and is then waited out.
            Task<TcpClient> accepted = proxy.AcceptTcpClientAsync();
            string request = null;
            if (accepted.Wait(60000))
                using (TcpClient client = accepted.Result)
                    request = new StreamReader(client.GetStream()).ReadLine();
            proxy.Stop();
            Wait(run);
            // An HTTPS request sent through a proxy opens with CONNECT host:port, which shows the
            // registry proxy was used.
            Assert.StartsWith("CONNECT ocr.invalid:", request);
        }

        [Fact]
        public void EncryptedPasswordAndProfiles()
        {
            // The service requires this password and offers two profiles. A run without /config is
            // expected to use First.
            StartService("--password", "s3cret pass", "--profile", "First=eng", "--profile", "Second=eng");
            // The stored password is encrypted in the form the program decrypts.
            Set("password", Encrypt("s3cret pass"));
            string scan = Image("scan.png", "profile words");

            Assert.Equal(0, Run("/src=" + scan, "/log=" + Log));
            Assert.Contains(Logged("eventDownload"), l => l.EndsWith(";First;"));

            string second = Path.Combine(Dir, "second.log");
            Assert.Equal(0, Run("/src=" + scan, "/config=Second", "/log=" + second));
            Assert.Contains(Logged("eventDownload", second), l => l.EndsWith(";Second;"));

            // A wrong stored password must make the connection fail.
            Set("password", Encrypt("wrong"));
            string third = Path.Combine(Dir, "third.log");
            Assert.Equal(Failed, Run("/src=" + scan, "/log=" + third));
            Assert.NotEmpty(Logged("ConnectionFalied", third));
        }

        [Fact]
        public void JobNumbersContinueFromTheLastRun()
        {
            StartService();
            string scan = Image("scan.png", "numbered words");

            Assert.Equal(0, Run("/src=" + scan, "/log=" + Log));
            // The job number carries over between runs, so converting the same file again logs #2.
            Assert.Contains(Logged("eventDownload"), l => l.Contains(";#1;"));
            string second = Path.Combine(Dir, "second.log");
            Assert.Equal(0, Run("/src=" + scan, "/log=" + second));
            Assert.Contains(Logged("eventDownload", second), l => l.Contains(";#2;"));
        }
    }
}
