/*
 * Tests of the job flow: the service going away mid-run, upper-case extensions, a list that mixes
 * a wildcard line with a folder line, wildcard output names, and list lines whose output part is
 * empty. Each test starts the service first and judges the run by its exit code, the PDF text and
 * log messages.
 */
using System.IO;
using System.Drawing.Imaging;
using Xunit;

namespace AutoOCRCSCL.Tests
{
    /// <summary>Faults once found in the job flow.</summary>
    public class FaultTests : Harness
    {
        public FaultTests()
        {
            StartService();
        }

        [Fact]
        public void ServiceLostDuringTheRunStopsTheWorkers()
        {
            // The .jpg is queued before the .png. The locked .png then keeps the worker waiting, so
            // only the connection check can end the run once the service is gone.
            Set("MaxThreads", 1);
            Image("in/first.jpg", "first words", ImageFormat.Jpeg);
            string locked = Image("in/second.png", "second words");
            string output = Path.Combine(Dir, "out");
            Chattr("+i", locked);
            try
            {
                var run = Start("/src=" + Path.Combine(Dir, "in"), "/dst=" + output, "/locked=wait", "/log=" + Log);
                // Waits for the first result, so the service is stopped only after at least one
                // job has gone through it.
                WaitFor(() => Directory.Exists(output) && Directory.GetFiles(output).Length > 0);
                StopService();

                // The run must end by itself with -1 and write no PDF for the still-locked file.
                Assert.Equal(Failed, Wait(run));
                Assert.NotEmpty(Logged("ConnectionFalied"));
                Assert.False(File.Exists(Path.Combine(output, "second.pdf")));
            }
            finally
            {
                Chattr("-i", locked);
            }
        }

        [Fact]
        public void UpperCaseExtensionGivesPdfBesideTheInput()
        {
            string scan = Image("SCAN.TIF", "upper words", ImageFormat.Tiff);

            Assert.Equal(0, Run("/src=" + scan, "/log=" + Log));
            Assert.Contains("upper", PdfText(Path.Combine(Dir, "SCAN.pdf")));
            // The result takes a lower-case .pdf extension, and no renamed copy of the input may
            // appear beside it.
            Assert.False(File.Exists(Path.Combine(Dir, "SCAN_1.TIF")));
        }

        [Fact]
        public void FolderLineAfterWildcardLineUsesAllTypes()
        {
            Image("a/one.png", "one words");
            Image("b/two.jpg", "two words", ImageFormat.Jpeg);
            string list = Path.Combine(Dir, "list.txt");
            // The first line's *.png filter must not carry over to the folder line, whose .jpg is
            // converted as well.
            File.WriteAllLines(list, new[] { Path.Combine(Dir, "a", "*.png"), Path.Combine(Dir, "b") });

            Assert.Equal(0, Run("/src=" + list, "/log=" + Log));
            Assert.True(File.Exists(Path.Combine(Dir, "a", "one.pdf")));
            Assert.Contains("two", PdfText(Path.Combine(Dir, "b", "two.pdf")));
        }

        [Fact]
        public void WildcardOutputNamesEachResultAfterItsInput()
        {
            string one = Image("one.png", "one words");
            // A '*' output name is replaced by each input's base name, both for a single file and
            // for a folder of mixed types.
            Assert.Equal(0, Run("/src=" + one, "/dst=" + Path.Combine(Dir, "o1", "*.pdf"), "/log=" + Log));
            Assert.Contains("one", PdfText(Path.Combine(Dir, "o1", "one.pdf")));

            Image("f/two.png", "two words");
            Image("f/three.jpg", "three words", ImageFormat.Jpeg);
            Assert.Equal(0, Run("/src=" + Path.Combine(Dir, "f"), "/dst=" + Path.Combine(Dir, "o2", "*.pdf"), "/log=" + Log));
            Assert.Contains("two", PdfText(Path.Combine(Dir, "o2", "two.pdf")));
            Assert.Contains("three", PdfText(Path.Combine(Dir, "o2", "three.pdf")));
        }

        [Fact]
        public void ListLineWithEmptyOutputMeansNoOutput()
        {
            string list = Path.Combine(Dir, "list.txt");
            // A trailing ';' with nothing after it counts as no output path, so the PDF goes
            // beside the input just as for the line without one.
            File.WriteAllLines(list, new[] { Image("c.png", "third words") + ";", Image("d.png", "fourth words") });

            Assert.Equal(0, Run("/src=" + list, "/log=" + Log));
            Assert.Contains("third", PdfText(Path.Combine(Dir, "c.pdf")));
            Assert.Contains("fourth", PdfText(Path.Combine(Dir, "d.pdf")));
        }
    }
}
