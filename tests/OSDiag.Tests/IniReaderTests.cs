/*
 * Reads typed values with IniReader.ReadIniValue from the Vision2000.ini that TestSettings writes.
 * It covers string, int, bool and double parsing, and checks that a missing key or an empty value
 * falls back to the default passed in.
 */
using System.Globalization;
using OSDiag.Classes;
using Xunit;

namespace OSDiag.Tests
{
    public class IniReaderTests
    {
        private const string strIni = ".\\Vision2000.ini";

        public IniReaderTests()
        {
            TestSettings.Write();
        }

        [Fact]
        public void ReadsEachTypeFromTheFile()
        {
            // With the invariant culture, "2.5" parses with a dot as the decimal separator
            // whatever the machine's locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The file holds "Text = Hello ", so expecting "Hello" shows that spaces around the
            // key and the value are dropped.
            Assert.Equal("Hello", IniReader.ReadIniValue(strIni, "OSDiag", "Text", "default"));
            Assert.Equal(42, IniReader.ReadIniValue(strIni, "OSDiag", "Number", 0));
            Assert.True(IniReader.ReadIniValue(strIni, "OSDiag", "Flag", false));
            // Only 1 is true.
            Assert.False(IniReader.ReadIniValue(strIni, "OSDiag", "NotFlag", true));
            Assert.Equal(2.5, IniReader.ReadIniValue(strIni, "OSDiag", "Ratio", 0.0));
        }

        [Theory]
        [InlineData("Missing")]
        [InlineData("Empty")]
        public void MissingKeyOrEmptyValueGivesTheDefault(string strKey)
        {
            Assert.Equal("default", IniReader.ReadIniValue(strIni, "OSDiag", strKey, "default"));
            Assert.Equal(7, IniReader.ReadIniValue(strIni, "OSDiag", strKey, 7));
            Assert.True(IniReader.ReadIniValue(strIni, "OSDiag", strKey, true));
            Assert.Equal(1.5, IniReader.ReadIniValue(strIni, "OSDiag", strKey, 1.5));
        }
    }
}
