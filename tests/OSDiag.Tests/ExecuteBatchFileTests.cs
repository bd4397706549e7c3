using System.IO;
using OSDiag.Classes;
using Xunit;

namespace OSDiag.Tests
{
    public class ExecuteBatchFileTests
    {
        [Fact]
        public void CommandHasRunWhenTheCallReturns()
        {
            File.Delete("batch.txt");

            ExecuteBatchFile.ExecuteCommand("echo restarted > batch.txt");

            Assert.Equal("restarted", File.ReadAllText("batch.txt").Trim());
        }
    }
}
