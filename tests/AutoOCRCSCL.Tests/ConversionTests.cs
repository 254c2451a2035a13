/*
 * End-to-end tests that run the program's executable against a local OCR service and check the
 * files it writes. They cover where each PDF lands for a single file, a folder tree, a wildcard, a
 * list file and a name template, and what becomes of the input on delete, lock and conversion
 * failure. The constructor starts the service, so the registry already points at it before any
 * Run. Results are judged by the exit code, the text pdftotext extracts and named messages in the
 * run log.
 */
using System.IO;
using System.Drawing.Imaging;
using Xunit;

namespace AutoOCRCSCL.Tests
{
    /// <summary>Sources, destinations and what happens to the input.</summary>
    public class ConversionTests : Harness
    {
        public ConversionTests()
        {
            StartService();
        }

        [Fact]
        public void ImageBecomesSearchablePdfInTheDestinationFolder()
        {
            string output = Path.Combine(Dir, "out");

            // With /dst set to a folder, the result keeps the input's base name and takes a .pdf
            // extension.
            Assert.Equal(0, Run("/src=" + Image("scan.png", "Hello searchable world"), "/dst=" + output, "/log=" + Log));
            Assert.Contains("searchable", PdfText(Path.Combine(output, "scan.pdf")));
            Assert.NotEmpty(Logged("eventUploaded"));
            Assert.NotEmpty(Logged("eventDownload"));
        }

        [Fact]
        public void FolderWithSubfoldersIsMirrored()
        {
            Image("in/top.png", "top words");
            Image("in/sub/low.png", "lower words");

            // /subfolders=true recreates the source tree under the destination, so in/sub/low.png
            // becomes out/sub/low.pdf.
            Assert.Equal(0, Run("/src=" + Path.Combine(Dir, "in"), "/dst=" + Path.Combine(Dir, "out"), "/subfolders=true", "/log=" + Log));
            Assert.Contains("top", PdfText(Path.Combine(Dir, "out", "top.pdf")));
            Assert.Contains("lower", PdfText(Path.Combine(Dir, "out", "sub", "low.pdf")));
        }

        [Fact]
        public void WildcardConvertsOnlyMatchingFiles()
        {
            Image("in/match.png", "matching words");
            Image("in/other.jpg", "other words", ImageFormat.Jpeg);

            // Without /dst each PDF is written beside its input, and the pattern leaves the .jpg
            // in the same folder unconverted.
            Assert.Equal(0, Run("/src=" + Path.Combine(Dir, "in", "*.png"), "/log=" + Log));
            Assert.True(File.Exists(Path.Combine(Dir, "in", "match.pdf")));
            Assert.False(File.Exists(Path.Combine(Dir, "in", "other.pdf")));

            Image("in/sub/low.png", "lower words");
            // With recursion added, the *.png pattern also applies inside subfolders, and the
            // results mirror the tree under out.
            Assert.Equal(0, Run("/src=" + Path.Combine(Dir, "in", "*.png"), "/subfolders=true", "/dst=" + Path.Combine(Dir, "out"), "/log=" + Log));
            Assert.True(File.Exists(Path.Combine(Dir, "out", "match.pdf")));
            Assert.True(File.Exists(Path.Combine(Dir, "out", "sub", "low.pdf")));
        }

        [Fact]
        public void ListFileSendsEachResultWhereItsLineSays()
        {
            string list = Path.Combine(Dir, "list.txt");
            string custom = Path.Combine(Dir, "out", "custom.pdf");
            // Each list line holds an input path, optionally followed by ';' and an output path.
            // The second line has no output, so its PDF goes beside the input.
            File.WriteAllLines(list, new[] { Image("first.png", "first words") + ";" + custom, Image("second.png", "second words") });

            Assert.Equal(0, Run("/src=" + list, "/log=" + Log));
            Assert.Contains("first", PdfText(custom));
            Assert.Contains("second", PdfText(Path.Combine(Dir, "second.pdf")));
        }

        [Fact]
        public void NameTemplateAndOverwrite()
        {
            string scan = Image("scan.png", "template words");
            // {origname} and {profile} are filled from the input's base name and the profile name,
            // giving scan_Standard.pdf here.
            string template = "/dst=" + Path.Combine(Dir, "out", "{origname}_{profile}.pdf");
            string result = Path.Combine(Dir, "out", "scan_Standard.pdf");

            Assert.Equal(0, Run("/src=" + scan, template, "/log=" + Log));
            Assert.Contains("template", PdfText(result));
            // With /overwrite=false the existing result is kept and the new one takes a numbered
            // suffix, _1 for the first clash.
            Assert.Equal(0, Run("/src=" + scan, template, "/overwrite=false", "/log=" + Log));
            Assert.Contains("template", PdfText(Path.Combine(Dir, "out", "scan_Standard_1.pdf")));

            // The first result is replaced with plain text, so the third run's PDF text shows that
            // it rewrote the file. No _2 file may appear, and a separate log holds only this run's
            // overwrite message.
            File.WriteAllText(result, "old");
            string third = Path.Combine(Dir, "third.log");
            Assert.Equal(0, Run("/src=" + scan, template, "/overwrite=true", "/log=" + third));
            Assert.Contains("template", PdfText(result));
            Assert.False(File.Exists(Path.Combine(Dir, "out", "scan_Standard_2.pdf")));
            Assert.NotEmpty(Logged("FileIsOverwritten", third));
        }

        [Fact]
        public void DeleteRemovesTheInputAfterSaving()
        {
            string scan = Image("scan.png", "deleted words");

            Assert.Equal(0, Run("/src=" + scan, "/del=true", "/log=" + Log));
            Assert.Contains("deleted", PdfText(Path.Combine(Dir, "scan.pdf")));
            Assert.False(File.Exists(scan));
            Assert.NotEmpty(Logged("eventDeleted"));
        }

        [Fact]
        public void LockedInputIsSkippedMarkedOrAwaited()
        {
            string scan = Image("locked.png", "locked words");
            // chattr +i makes the file immutable, which the program treats as locked. The finally
            // block clears the flag so Dispose can delete the folder.
            Chattr("+i", scan);
            try
            {
                // By default a locked file is skipped, a .lock marker is left beside it, and the
                // run exits with 1.
                Assert.Equal(1, Run("/src=" + scan, "/log=" + Log));
                Assert.True(File.Exists(scan + ".lock"));
                Assert.NotEmpty(Logged("FileIsBlocked"));

                string second = Path.Combine(Dir, "second.log");
                // While that marker exists, a later run skips the file again and logs the reason.
                Run("/src=" + scan, "/log=" + second);
                Assert.Contains(Logged("LockIsExist", second), l => l.Contains(Text("FileIsSkipped")));

                File.Delete(scan + ".lock");
                // With /locked=wait the run keeps waiting for the file; the flag is cleared after
                // three seconds so the run can convert it and exit with 0.
                var run = Start("/src=" + scan, "/locked=wait", "/log=" + Path.Combine(Dir, "third.log"));
                System.Threading.Thread.Sleep(3000);
                Chattr("-i", scan);
                Assert.Equal(0, Wait(run));
                Assert.Contains("locked", PdfText(Path.Combine(Dir, "locked.pdf")));
            }
            finally
            {
                Chattr("-i", scan);
            }
        }

        [Fact]
        public void UnconvertibleFileGoesToTheErrorFolder()
        {
            string bad = Path.Combine(Dir, "bad.png");
            File.WriteAllText(bad, "this is not an image");
            string errors = Path.Combine(Dir, "errors");

            // A file the service cannot convert fails the run and is moved, not copied, into the
            // /err folder.
            Assert.Equal(Failed, Run("/src=" + bad, "/err=" + errors, "/log=" + Log));
            Assert.True(File.Exists(Path.Combine(errors, "bad.png")));
            Assert.False(File.Exists(bad));
            Assert.NotEmpty(Logged("MovedToErrorFolder"));
        }
    }
}
