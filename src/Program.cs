namespace AutoOCRCSCL
{
    internal static class Program
    {
        /// <summary>
        /// Exit code: 0 done, 1 a locked file was skipped, -1 error.
        /// </summary>
        private static int Main(string[] args)
        {
            AutoOCRHelper helper = new AutoOCRHelper(args);
            helper.Start();
            return helper.ExitStatusCode;
        }
    }
}
