using NLog;
using System.Diagnostics;

namespace OSDiag.Classes
{
    public static class ExecuteBatchFile
    {
        static private Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Runs the command through cmd.exe and blocks the caller until it exits; stderr and the
        /// exit code are logged, not returned.
        /// </summary>
        static public void ExecuteCommand(string command)
        {
            logger.Info("ExecuteBatchFile start");
            Process process = Process.Start(new ProcessStartInfo("cmd.exe", "cmd /c " + command)
            {
                CreateNoWindow = false,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });

            // Standard output is drained and discarded, and stderr is read to its end before the
            // wait, so a full pipe never blocks the command.
            process.BeginOutputReadLine();
            string standardErr = process.StandardError.ReadToEnd();
            process.WaitForExit();

            // ExitCode is read before Close, which releases the process and makes ExitCode
            // unavailable.
            int exitCode = process.ExitCode;
            process.Close();

            // Empty stderr is logged as "(none)".
            standardErr = string.IsNullOrEmpty(standardErr) ? "(none)" : standardErr;
            string strInfo = string.Format("ExecuteBatchFile finished\nError: {0} \nExitCode: {1}",
                standardErr,
                exitCode);
            logger.Info(strInfo);
        }
    }
}
