using System.IO;

namespace OSDiag.Tests
{
    /// <summary>
    /// Writes the Vision2000.ini that the tests read into the working directory, where the
    /// program looks for it; once a run, so no test reads it while it is being written.
    /// </summary>
    internal static class TestSettings
    {
        private static readonly object s_oLock = new object();
        private static bool s_bWritten = false;

        public static void Write()
        {
            lock (s_oLock)
            {
                if (s_bWritten)
                    return;
                File.WriteAllText("Vision2000.ini",
                    "[OSDiag]\n" +
                    "Text = Hello \n" +
                    "Number=42\n" +
                    "Flag=1\n" +
                    "NotFlag=2\n" +
                    "Ratio=2.5\n" +
                    "Empty=\n" +
                    "\n" +
                    "[Watchdog]\n" +
                    "LocalAddr=127.0.0.1\n");
                s_bWritten = true;
            }
        }
    }
}
