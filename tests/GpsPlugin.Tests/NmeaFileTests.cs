/*
 * Writes three NMEA sentences to a temporary file, plays it through a file source added to a
 * caster, and checks that every line arrives both as a raw sentence and as a parsed sentence with
 * the matching formatter. Both queues are filled from the caster's events and read only after
 * polling.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using GnssTool.NMEA.Sentences;
using Xunit;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin.Tests
{
    public class NmeaFileTests
    {
        [Fact]
        public void AFilePlayedIntoTheCasterComesOutAsSentences()
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { Poll.RMC, Poll.GGA, Poll.GSA });
            var caster = new NmeaCasterNPC();
            var lines = new ConcurrentQueue<string>();
            var formatters = new ConcurrentQueue<string>();
            caster.CorrectSentence += (sender, e) => lines.Enqueue(e);
            caster.ParsedSentence += (sender, e) => formatters.Enqueue(((IApprovedSentenceFields)e).Formatter);

            // as GpsPlugin.CreateSource joins a file device
            var source = new FileSourceHandlerNPC("GNSS", file, 10, 2);
            source.Start();
            caster.AddSource(source);
            // Distinct lets the check pass whether a line arrives once or several times.
            Assert.True(Poll.Until(() => lines.Distinct().Count() == 3 && formatters.Distinct().Count() == 3));
            source.Dispose();

            // Sorting makes the comparison independent of arrival order: "$GPGGA" sorts before
            // "$GPGSA", which sorts before "$GPRMC".
            Assert.Equal(new[] { Poll.GGA, Poll.GSA, Poll.RMC }, lines.Distinct().OrderBy(l => l));
            Assert.Equal(new[] { "GGA", "GSA", "RMC" }, formatters.Distinct().OrderBy(f => f));
        }
    }
}
