/*
 * Asserts that a key with a resx entry localises to that text and that a key without one comes
 * back unchanged.
 */
using Xunit;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin.Tests
{
    public class LocalisationTests
    {
        [Fact]
        public void LocaliseGivesTheResxTextOrTheKey()
        {
            Assert.Equal("NMEA Source Manager", TH.Localise(TH.NMEA_SOURCE_MANAGER_WIN_TITLE));
            Assert.Equal("no_such_key", TH.Localise("no_such_key"));
        }
    }
}
