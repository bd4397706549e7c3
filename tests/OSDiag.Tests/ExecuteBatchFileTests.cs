/*
 * Checks that ExecuteBatchFile.ExecuteCommand returns only after its command has run, and that
 * heavy output on both streams cannot stall it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using OSDiag.Classes;
using Xunit;

namespace OSDiag.Tests
{
    public class ExecuteBatchFileTests
    {
        [Fact]
        public void CommandHasRunWhenTheCallReturns()
        {
            // Removing any earlier copy keeps a stale file from passing the check.
            File.Delete("batch.txt");

            ExecuteBatchFile.ExecuteCommand("echo restarted > batch.txt");

            Assert.Equal("restarted", File.ReadAllText("batch.txt").Trim());
        }

        [Fact]
        public async Task OutputLargerThanThePipeBufferDoesNotHang()
        {
            // 256 KB to standard output and to standard error, more than a pipe holds.
            File.WriteAllText("large.txt", new string('x', 256 * 1024));
            string strType = OperatingSystem.IsWindows() ? "type" : "cat";

            Task taskRun = Task.Run(() => ExecuteBatchFile.ExecuteCommand(
                string.Format("{0} large.txt && {0} large.txt 1>&2", strType)));
            // If the 20-second delay finishes first, WhenAny returns it and the test fails as a
            // hang.
            Assert.Same(taskRun, await Task.WhenAny(taskRun, Task.Delay(TimeSpan.FromSeconds(20))));
        }
    }
}
