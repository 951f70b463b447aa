/*
 * Exercises the black-box recorder and its replay source in a folder of its own per test instance,
 * which Dispose removes. Tests build record lines with Line, place them in the recorder's files
 * while it is stopped, and read files or backups back with ZipText and Sources to compare record
 * sources in order. Checks on records written after a Record call retry through Poll.Until instead
 * of reading once.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using GnssTool.NMEA.Sentences;
using Ionic.Zip;
using Xunit;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin.Tests
{
    public class BlackBoxTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh GUID-named folder
        /// and no files are shared.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly BlackBoxRecorder _recorder;

        static BlackBoxTests()
        {
            // keeps the recorder's default storages out of the user's folders
            Environment.SetEnvironmentVariable("APPLICATION_USERLOCAL_DIRECTORY", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        }

        public BlackBoxTests()
        {
            _recorder = new BlackBoxRecorder { Writeback = 0, TemporaryStorage = Path.Combine(_dir, "Temporary"), PermanentStorage = Path.Combine(_dir, "Permanent") };
        }

        public void Dispose()
        {
            _recorder.Dispose();
            Directory.Delete(_dir, true);
        }

        private static string Line(string source, string sentence, int milliseconds = 0)
        {
            // Every line shares one fixed timestamp, offset by the given milliseconds, and the
            // sentence gets a CRLF end; Line("AIS", Poll.VDM, 10) is stamped 10 ms after
            // Line("GNSS", Poll.RMC).
            return new BlackBoxRecord(new DateTime(2026, 12, 10, 9, 58, 4).AddMilliseconds(milliseconds), source, false, Encoding.ASCII.GetBytes(sentence + "\r\n")).ToString();
        }

        private static string[] Sources(string text)
        {
            // Empty entries are dropped, so a trailing newline adds no record and empty text gives
            // an empty array; sources keep file order.
            return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => BlackBoxRecord.Parse(l).Source).ToArray();
        }

        private static string ZipText(string file)
        {
            // Single throws unless the archive holds exactly one entry, so a second entry fails
            // the test here.
            using (var zip = ZipFile.Read(file))
            using (var reader = new StreamReader(zip.Entries.Single().OpenReader()))
                return reader.ReadToEnd();
        }

        private static void WriteZip(string file, string text)
        {
            using (var zip = new ZipFile())
            {
                zip.AddEntry(Path.GetFileNameWithoutExtension(file), Encoding.ASCII.GetBytes(text));
                zip.Save(file);
            }
        }

        [Fact]
        public void RecordsComeBackFromTheBackup()
        {
            _recorder.Record("GNSS", Encoding.ASCII.GetBytes(Poll.RMC));
            _recorder.Record("AIS", Encoding.ASCII.GetBytes(Poll.VDM));

            BlackBoxRecord[] records = null;
            // Backup is taken again on every poll until both records appear in it.
            Assert.True(Poll.Until(() =>
            {
                records = ZipText(_recorder.Backup()).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(BlackBoxRecord.Parse).ToArray();
                return records.Length == 2;
            }));
            Assert.Equal(new[] { "GNSS", "AIS" }, records.Select(r => r.Source));
            Assert.Equal(new[] { Poll.RMC, Poll.VDM }, records.Select(r => Encoding.ASCII.GetString(r.Data)));
        }

        [Fact]
        public void ARestartWithoutRotationKeepsWhatTheFileHolds()
        {
            // as Backup leaves it when both backup locations fail
            _recorder.TimeLoop = int.MaxValue;
            // The file is replaced while the recorder is stopped; after Restart its one record
            // must stay, with the new GNSS record after it.
            _recorder.Stop();
            WriteZip(_recorder.FullName, Line("Kept", Poll.RMC));
            _recorder.Restart();
            _recorder.Record("GNSS", Encoding.ASCII.GetBytes(Poll.GGA));

            string[] sources = null;
            Assert.True(Poll.Until(() => (sources = Sources(ZipText(_recorder.Backup()))).Contains("GNSS")));
            Assert.Equal(new[] { "Kept", "GNSS" }, sources);
        }

        [Fact]
        public void AFailedRotationGoesOnRecordingIntoTheSameFile()
        {
            _recorder.Stop();
            WriteZip(_recorder.FullName0, Line("Previous", Poll.RMC));
            WriteZip(_recorder.FullName, Line("Current", Poll.GGA));
            // Restart runs with this leftover named after FullName0 in place; the recorder must
            // still be running, and FullName must keep only its "Current" record, with nothing
            // from "Previous" added.
            File.WriteAllText(_recorder.FullName0 + ".delete.me", "leftover");
            _recorder.Restart();
            Assert.True(_recorder.IsRunning);

            _recorder.Stop();
            Assert.Equal(new[] { "Current" }, Sources(ZipText(_recorder.FullName)));
        }

        [Fact]
        public void AReplayedFileSpeaksThroughTheCasterAndStopRemovesItsSources()
        {
            var file = Path.Combine(_dir, "replay");
            File.WriteAllText(file, Line("GNSS", Poll.RMC) + Line("AIS", Poll.VDM, 10));
            var caster = new NmeaCasterNPC();
            var heard = new ConcurrentQueue<string>();
            // The sender's name must read "BlackBox-" plus the recorded source, and the formatter
            // gives the sentence type.
            caster.ParsedSentence += (sender, e) => heard.Enqueue(sender.Name + " " + ((IApprovedSentenceFields)e).Formatter);
            var replay = new BlackBoxSourceHandler(caster) { FileName = file };

            replay.Start();
            // Distinct lets a sentence be heard more than once, and the sorted comparison below
            // ignores arrival order.
            Assert.True(Poll.Until(() => heard.Distinct().Count() == 2));
            replay.Stop();

            Assert.Equal(new[] { "BlackBox-AIS VDM", "BlackBox-GNSS RMC" }, heard.Distinct().OrderBy(h => h));
            Assert.Empty(caster.Sources);
        }

        [Fact]
        public void ANewRecorderRecordsIntoItsDefaultStorage()
        {
            using (var recorder = new BlackBoxRecorder())
                Assert.True(Poll.Until(() => File.Exists(recorder.FullName)));
        }

        [Fact]
        public void TimeLoopIsNeverBelowTheMinimum()
        {
            // 10 is expected to lie below the minimum, so the setter raises it to
            // MINIMUM_TIME_LOOP, while one above the minimum is kept.
            _recorder.TimeLoop = 10;
            Assert.Equal(BlackBoxRecorder.MINIMUM_TIME_LOOP, _recorder.TimeLoop);
            _recorder.TimeLoop = BlackBoxRecorder.MINIMUM_TIME_LOOP + 1;
            Assert.Equal(BlackBoxRecorder.MINIMUM_TIME_LOOP + 1, _recorder.TimeLoop);
        }

        [Fact]
        public void RestartKeepsANonEmptyFileAndDropsAnEmptyOne()
        {
            // With Raw output, an empty FullName must not become FullName0 on Restart, while a
            // file holding one record must end up as FullName0 with that record.
            _recorder.Target = BlackBoxRecorder.OutputType.Raw;
            _recorder.Stop();
            File.Delete(_recorder.FullName0);
            File.WriteAllText(_recorder.FullName, "");
            _recorder.Restart();
            Assert.False(File.Exists(_recorder.FullName0));

            _recorder.Stop();
            File.WriteAllText(_recorder.FullName, Line("GNSS", Poll.RMC));
            _recorder.Restart();
            Assert.Equal(new[] { "GNSS" }, Sources(File.ReadAllText(_recorder.FullName0)));
        }

        [Fact]
        public void ARawBackupHoldsThePreviousFileBeforeTheCurrentOne()
        {
            _recorder.Target = BlackBoxRecorder.OutputType.Raw;
            _recorder.Stop();
            File.WriteAllText(_recorder.FullName0, Line("Previous", Poll.RMC));
            File.WriteAllText(_recorder.FullName, Line("Current", Poll.GGA));

            // For Raw output Backup gives a plain-text file with the previous file's records
            // before the current ones.
            Assert.Equal(new[] { "Previous", "Current" }, Sources(File.ReadAllText(_recorder.Backup())));
        }
    }
}
