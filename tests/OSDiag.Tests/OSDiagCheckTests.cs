/*
 * Tests OSDiagCheck's static shutdown state and status events. Stopping the shutdown timer clears
 * the flag and sets a message. An OSDiagStatus raises its PropertyChanged and
 * OSDiagCheck.StatusChanged once for each change of value.
 */
using OSDiag.Classes;
using Xunit;

namespace OSDiag.Tests
{
    public class OSDiagCheckTests
    {
        public OSDiagCheckTests()
        {
            // OSDiagCheck's socket handler reads [Watchdog] when the class loads.
            TestSettings.Write();
        }

        [Fact]
        public void StopShutdownTimerCancelsTheCountdown()
        {
            // Setting the flag first shows that StopShutdownTimer is what clears it.
            OSDiagCheck.shutdownFlag.ShutdownActive = true;

            OSDiagCheck.StopShutdownTimer();

            Assert.False(OSDiagCheck.shutdownFlag.ShutdownActive);
            Assert.Equal("Shutdown canceled by user", OSDiagCheck.message.Text);
        }

        [Fact]
        public void OnlyANewStatusRaisesTheEvents()
        {
            OSDiagStatus oStatus = new OSDiagStatus("Pump", -1);
            int nPropertyChanged = 0;
            int nStatusChanged = 0;
            oStatus.PropertyChanged += (sender, e) => nPropertyChanged++;
            OSDiagCheck.StatusChanged += (sender, e) => nStatusChanged++;

            oStatus.Status = 3;
            Assert.Equal(1, nPropertyChanged);
            Assert.Equal(1, nStatusChanged);

            // Assigning the same value again raises neither event, so both counts stay at 1.
            oStatus.Status = 3;
            Assert.Equal(1, nPropertyChanged);
            Assert.Equal(1, nStatusChanged);
        }
    }
}
