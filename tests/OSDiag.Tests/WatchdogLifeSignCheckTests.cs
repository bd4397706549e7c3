using System.Threading;
using OSDiag.Classes;
using Xunit;

namespace OSDiag.Tests
{
    public class WatchdogLifeSignCheckTests
    {
        [Fact]
        public void EvaluateReportsChangesAndPersistingStates()
        {
            // In time first, then a new timeout that persists, then back in time after a life sign.
            WatchdogLifeSignCheck oWatchdog = new WatchdogLifeSignCheck(1);
            oWatchdog.StartCheck();
            Assert.Equal(4, oWatchdog.Evaluate("101B"));
            Assert.Equal(0, oWatchdog.Evaluate("101B"));
            Thread.Sleep(1100);
            Assert.Equal(7, oWatchdog.Evaluate("101B"));
            Assert.Equal(-1, oWatchdog.Evaluate("101B"));
            oWatchdog.Touch();
            Assert.Equal(4, oWatchdog.Evaluate("101B"));
        }
    }
}
