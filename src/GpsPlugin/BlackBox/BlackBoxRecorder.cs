/*
 * Records timestamped data into a rolling file under TemporaryStorage, either as a one-entry zip
 * or as raw appended lines. Record only enqueues; a ThreadWorker started by Restart drains the
 * queue through WriteRecords for TimeLoop seconds, and the completion handler then calls Restart
 * again, which renames the current file to the '.0' name so one earlier generation is kept. Backup
 * stops the worker, merges the '.0' file and the current file into a timestamped copy in
 * PermanentStorage, then restarts. Setters that change the file location or format take _locker
 * and restart a running worker, so the next file uses the new settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using WELNEVEL.SystemEx;
using StreamEx = WELNEVEL.SystemEx.Extension.StreamExtensions;
using StringEx = WELNEVEL.SystemEx.Extension.StringExtensions;
using Ionic.Zip;
using NLog;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    /// <summary>
    /// All saved messages in the queue.
    /// </summary>
    /// <example>
    /// var bbx = new BlackBoxRecorder();
    /// bbx.Record("Network 1231", Encoding.ASCII.GetBytes("$GPGLL,4213.51155,N,01826.52652,E,095804.714,A,A*44"));
    /// var savedFile = bbx.Backup();
    /// </example>
    class BlackBoxRecorder : Disposable
    {
        /// <summary>Minimum time value of the time loop parameter</summary>
        public const int MINIMUM_TIME_LOOP = 3600;
        /// <summary>
        /// Name of the current file in TemporaryStorage; the previous generation uses the same name
        /// plus '.0'.
        /// </summary>
        public const string FILENAME = "nmea-blackbox.zip";

        /// <summary>
        /// Both default folders are built from the application user-local directory variable, with
        /// BlackBox\Temporary and BlackBox\Permanent beneath it.
        /// </summary>
        public static readonly string DEFAULT_TEMPORARY_STORAGE =
            Path.Combine(StringEx.StringExtensions.EvaluateEnvironmentVariables("$(APPLICATION_USERLOCAL_DIRECTORY)"),
                "BlackBox", "Temporary");

        public static readonly string DEFAULT_PERMANENT_STORAGE =
            Path.Combine(StringEx.StringExtensions.EvaluateEnvironmentVariables("$(APPLICATION_USERLOCAL_DIRECTORY)"),
                "BlackBox", "Permanent");

        /// <summary>
        /// Seconds WriteRecords waits after taking a record before writing it and everything queued
        /// behind it.
        /// </summary>
        public const int DEFAULT_WRITEBACK = 10; // seconds

        /// <summary>
        /// Current background writer; null while stopped, and replaced by each Restart.
        /// </summary>
        private ThreadWorker _worker;
        /// <summary>
        /// Guards worker replacement and the settings that decide the file path and format; Backup
        /// and Restart hold it while calling Stop and Restart, which works because Monitor locks
        /// are reentrant on the same thread.
        /// </summary>
        private volatile object _locker = new object();
        /// <summary>
        /// Unbounded queue shared by Record callers and the writer thread; Add never waits for
        /// room, and records stay queued while no worker is running.
        /// </summary>
        private BlockingCollection<BlackBoxRecord> _queue = new BlockingCollection<BlackBoxRecord>(new ConcurrentQueue<BlackBoxRecord>());
        private string _temporaryStorage;
        private string _permanentStorage;
        private string _fileName = FILENAME;
        /// <summary>
        /// Length of one recording cycle in seconds; Backup sets int.MaxValue as a marker that
        /// turns rotation off.
        /// </summary>
        private int _timeLoop = MINIMUM_TIME_LOOP; // seconds
        private OutputType _target = OutputType.Zip;

        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public enum OutputType
        {
            Zip,
            Raw
        }

        // Public properties
        public OutputType Target { get { return _target; } set { if (_target != value) { lock (_locker) { _target = value; if (IsRunning) Restart(); } } } }
        /// <summary>
        /// Values under MINIMUM_TIME_LOOP are raised to it, so 60 becomes 3600; a change affects
        /// the running cycle too, because WriteRecords reads TimeLoop on every pass.
        /// </summary>
        public int TimeLoop { get { return _timeLoop; } set { if (_timeLoop != value) { _timeLoop = value < MINIMUM_TIME_LOOP ? MINIMUM_TIME_LOOP : value; } } }
        /// <summary>
        /// Zero or less turns the write-back delay off.
        /// </summary>
        public int Writeback { get; set; }
        /// <summary>
        /// HasWriteAccess throws if the folder cannot be created or written, leaving the old value
        /// in place; no restart follows because only Backup reads this folder.
        /// </summary>
        public string PermanentStorage { get { return _permanentStorage; } set { if (_permanentStorage != value) { HasWriteAccess(value); lock (_locker) { _permanentStorage = value; } } } }
        public string TemporaryStorage { get { return _temporaryStorage; } set { if (_temporaryStorage != value) { HasWriteAccess(value); lock (_locker) { _temporaryStorage = value; if (IsRunning) Restart(); } } } }
        public string FileName { get { return _fileName; } set { if (_fileName != value) { lock (_locker) { _fileName = value; if (IsRunning) Restart(); } } } }
        /// <summary>
        /// Previous generation, kept by Restart and merged first by CopyToPermanentStorage.
        /// </summary>
        public string FileName0 { get { return FileName + ".0"; } }
        public string FullName { get { return Path.Combine(TemporaryStorage, FileName); } }
        public string FullName0 { get { return Path.Combine(TemporaryStorage, FileName0); } }
        /// <summary>
        /// Stop clears _worker before aborting it, so IsRunning turns false at once.
        /// </summary>
        public bool IsRunning { get { return _worker != null && _worker.IsBusy; } }

        /// <summary>
        /// BlackBoxRecorder constructor
        /// </summary>
        public BlackBoxRecorder()
        {
            // The storage setters run HasWriteAccess and throw if a default folder is unusable;
            // they do not start the worker while _worker is null, hence the explicit Restart at
            // the end.
            Writeback = DEFAULT_WRITEBACK;
            PermanentStorage = DEFAULT_PERMANENT_STORAGE;
            TemporaryStorage = DEFAULT_TEMPORARY_STORAGE;
            Restart();
        }

        /// <summary>
        /// Dispose the BlackBoxRecorder
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Errors from Stop are logged and not thrown out of Dispose.
            try
            {
                Stop();
            }
            catch (Exception ex)
            {
                logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Record text data into the black box.
        /// </summary>
        /// <param name="source">The source parameter resresents source of the data.</param>
        /// <param name="data">The record param is an input data that have to be recorded.</param>
        public void Record(string source, byte[] data)
        {
            // Each record is stamped with DateTime.Now and marked as input when it is enqueued,
            // not when it is written, so the Writeback delay does not shift its time.
            if (source == null)
                throw new ArgumentNullException("source");
            else if (data == null)
                throw new ArgumentNullException("data");

            // Create record and send it to the queue.
            _queue.Add(new BlackBoxRecord(source, data));
        }

        /// <summary>
        /// Backup data into another file.
        /// </summary>
        /// <returns>Full name of the backup file.</returns>
        public string Backup()
        {
            // Holding the lock through Stop, copy and Restart keeps setters from restarting the
            // worker while the files are being read.
            lock (_locker)
            {
                Stop();

                string backupFullPath = null;
                // The backup name is a UTC timestamp in yyyyMMdd-HHmmss form, an underscore and
                // FileName; two backups in the same second get the same name, and the later one
                // replaces the earlier.
                string fileName = string.Concat(DateTime.UtcNow.ToString("yyyyMMdd-HHmmss"), '_', FileName);

                try
                {
                    backupFullPath = Path.Combine(PermanentStorage, fileName);
                    CopyToPermanentStorage(backupFullPath);
                    return backupFullPath;
                }
                catch (Exception primary)
                {
                    logger.ErrorException(primary.Message, primary);

                    try
                    {
                        // Try to save into the local application data folder
                        backupFullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), fileName);
                        // With DoNotVerify the local application data path is returned even if the
                        // folder is missing; CopyToPermanentStorage then creates it.
                        CopyToPermanentStorage(backupFullPath);
                        return backupFullPath;
                    }
                    catch (Exception secondary)
                    {
                        backupFullPath = null;

                        logger.ErrorException(secondary.Message, secondary);

                        // With both targets failing, rotation is switched off: Restart skips the
                        // rename and WriteRecords never ends a cycle by time, so data keeps
                        // growing in the current file instead of being rotated away.
                        TimeLoop = int.MaxValue;

                        throw;
                    }
                }
                finally
                {
                    // Runs on success and on failure, so recording always resumes; after the
                    // int.MaxValue case this restart skips rotation.
                    Restart();
                }
            }
        }

        /// <summary>
        /// Restart writing to a file.
        /// </summary>
        public void Restart()
        {
            lock (_locker)
            {
                Stop();

                // Delete zip log file
                if (TimeLoop != int.MaxValue)
                {
                    // The old '.0' file is moved to this name so the current file can take its
                    // place; the finally block deletes it.
                    string tempFileName = FullName0 + ".delete.me";

                    try
                    {
                        if (File.Exists(FullName))
                        {
                            FileInfo fi = new FileInfo(FullName);
                            // An empty current file is deleted and does not replace the previous
                            // generation.
                            if (fi.Length == 0) // Delte 
                            {
                                File.Delete(FullName);
                            }
                            else
                            {
                                // Example: with data in nmea-blackbox.zip and nmea-blackbox.zip.0,
                                // the old .0 becomes .0.delete.me and is deleted, the current file
                                // becomes .0, and the new worker starts a fresh nmea-blackbox.zip.
                                if (File.Exists(FullName0))
                                {
                                    File.Move(FullName0, tempFileName);
                                }
                                File.Move(FullName, FullName0);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rotation errors are only logged, so a locked file does not stop
                        // recording; the worker then writes into whatever file still has the
                        // current name.
                        logger.Debug(string.Format("Trouble to delete old BlackBox file ==> {0}", ex.Message));
                    }
                    finally
                    {
                        // Delete temp file
                        try
                        {
                            // File.Delete does nothing when the name does not exist, so this runs
                            // whether or not a rename happened.
                            File.Delete(tempFileName);
                        }
                        catch (Exception ex)
                        {
                            logger.Debug(string.Format("Trouble to delete old BlackBox file '{0}' ==> {1}", tempFileName, ex.Message));
                        }
                    }
                }

                // Run thread; without a rotation it goes on recording into the same file
                _worker = new ThreadWorker();
                _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
                _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
                // The full current path becomes e.Argument in _worker_DoWork.
                _worker.RunWorkerAsync(FullName);
            }
        }

        /// <summary>
        /// Stop writing a file.
        /// </summary>
        public void Stop()
        {
            // _worker is checked again under the lock, so concurrent callers abort a given worker
            // only once.
            if (_worker != null)
            {
                lock (_locker)
                {
                    var worker = _worker;
                    if (worker != null)
                    {
                        _worker = null;
                        worker.Abort();
                    }
                }
            }
        }

        #region Private methods
        /// <summary>
        /// Strips the last extension: 'nmea-blackbox.zip' gives 'nmea-blackbox'; for a name with no
        /// dot, LastIndexOf returns -1 and Substring throws.
        /// </summary>
        private string GetNameWithoutExtension(FileInfo fi)
        {
            return fi.Name.Substring(0, fi.Name.LastIndexOf('.'));
        }

        /// <summary>
        /// Merges the previous generation and then the current file into backupFullPath, oldest
        /// first, in the format chosen by Target; callers stop the worker first, so neither file is
        /// being written during the copy.
        /// </summary>
        private void CopyToPermanentStorage(string backupFullPath)
        {
            FileInfo fi = new FileInfo(backupFullPath);

            if (!Directory.Exists(fi.Directory.FullName))
                Directory.CreateDirectory(fi.Directory.FullName);

            switch (Target)
            {
                case OutputType.Zip:
                    using (ZipOutputStream zos = new ZipOutputStream(backupFullPath))
                    {
                        zos.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                        // One entry named after the backup file; the decompressed contents of
                        // every entry in both source archives are written into it, so the backup
                        // holds one continuous record stream.
                        zos.PutNextEntry(GetNameWithoutExtension(fi));

                        // Previous archive file
                        if (File.Exists(FullName0))
                        {
                            try
                            {
                                using (ZipFile zf = new ZipFile(FullName0))
                                {
                                    foreach (var ze in zf)
                                    {
                                        ze.Extract(zos);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An unreadable source archive is skipped with a warning, and the
                                // backup still gets the other one.
                                logger.WarnException(ex.Message, ex);
                            }
                        }

                        // Last archive file
                        if (File.Exists(FullName))
                        {
                            try
                            {
                                using (ZipFile zf = new ZipFile(FullName))
                                {
                                    foreach (var ze in zf)
                                    {
                                        ze.Extract(zos);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.WarnException(ex.Message, ex);
                            }
                        }
                    }
                    break;
                case OutputType.Raw:
                    // FileMode.Create truncates an existing backup; unlike the zip branch, a read
                    // error here goes up to Backup, which then tries the fallback folder.
                    using (FileStream fs = new FileStream(backupFullPath, FileMode.Create))
                    {
                        // Previous archive file
                        if (File.Exists(FullName0))
                        {
                            using (FileStream ls = new FileStream(FullName0, FileMode.Open))
                                ls.CopyTo(fs);
                        }

                        // Last archive file
                        if (File.Exists(FullName))
                        {
                            using (FileStream ls = new FileStream(FullName, FileMode.Open))
                                ls.CopyTo(fs);
                        }
                    }
                    break;
                default:
                    // Reached only with an OutputType value outside Zip and Raw.
                    throw new Exception(string.Format("Target type '{0}' is not supported.", Target));
            }
        }

        /// <summary>
        /// Check the directory if it has the write acces.
        /// </summary>
        /// <param name="directory">Name of the directory.</param>
        /// <param name="throwException">Parameter define if the exception should be thrown out of the function.</param>
        /// <returns>The checked directory has the write acces.</returns>
        private bool HasWriteAccess(string directory, bool throwException = true)
        {
            // Tests access by creating the folder if needed, then writing and deleting an empty
            // file with a random GUID name; with throwException false a failure returns false
            // instead of throwing.
            DirectoryInfo dirInfo = new DirectoryInfo(directory);
            try
            {
                // Create directory if it doesn't exist
                if (!Directory.Exists(dirInfo.FullName))
                    Directory.CreateDirectory(dirInfo.FullName);

                string fileName = Path.Combine(directory, Guid.NewGuid().ToString());

                try
                {
                    using (var fs = File.OpenWrite(fileName))
                    {
                    }
                }
                finally
                {
                    // Runs even if opening failed; an error from the delete also counts as no
                    // access.
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                if (throwException)
                    throw new Exception(string.Format("Process can't write into the directory: '{0}'", directory), ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts seconds to milliseconds with int arithmetic, so values over 2147483 seconds
        /// overflow.
        /// </summary>
        private int ToMilliseconds(int value) { return value * 1000; }

        /// <summary>
        /// Runs one recording cycle, which ends when cancellation is requested or when TimeLoop
        /// seconds have passed since the start, whichever comes first.
        /// </summary>
        private void WriteRecords(ThreadWorker worker, Stream stream)
        {
            DateTime start = DateTime.Now;
            BlackBoxRecord record;

            while (!worker.CancellationPending && TimeLoop > (DateTime.Now - start).TotalSeconds)
            {
                // The one-second timeout lets the loop check cancellation and the time limit again
                // even when no data arrives.
                if (_queue.TryTake(out record, 1000))
                {
                    // Example: with the default Writeback of 10, up to 100 sleeps of 100 ms let
                    // more records queue before one batch is written.
                    if (Writeback > 0)
                    {
                        // Wait in steps, so that a stop writes the taken record and does not abort the worker
                        for (int waited = 0; waited < ToMilliseconds(Writeback) && !worker.CancellationPending; waited += 100)
                            System.Threading.Thread.Sleep(100);
                    }

                    // Rewrite all other queued items
                    do
                    {
                        // Each record becomes one line from BlackBoxRecord.ToString, written in
                        // queue order.
                        StreamEx.StreamExtensions.Write(stream, record.ToString());
                    } while (_queue.TryTake(out record));
                }
            }
        }

        /// <summary>
        /// Runs after _worker_DoWork returns. A finish that was not cancelled, which includes a
        /// cycle ended by TimeLoop or by a logged error, starts a new Restart on a separate task.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            logger.Debug("Start");

            if (!e.Cancelled)
            {
                // Start a new recording cycle
                Task.Factory.StartNew(() => 
                { 
                    Restart(); 
                });
            }

            logger.Debug("Finished");
        }

        /// <summary>
        /// Opens the current file in the Target format and hands it to WriteRecords until the cycle
        /// ends.
        /// </summary>
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            logger.Debug("Start");

            var worker = sender as ThreadWorker;
            if (worker == null)
            {
                logger.Fatal("Method has been called unexpectally");
            }
            else
            {
                try
                {
                    string name = (string)e.Argument;
                    // The zip entry is named after the file without its extension.
                    string file = GetNameWithoutExtension(new System.IO.FileInfo(name));

                    switch (Target)
                    {
                        case OutputType.Zip:
                            // A file left without rotation still holds recorded data
                            byte[] kept = File.Exists(name) ? File.ReadAllBytes(name) : new byte[0];
                            // The old bytes were read first because ZipOutputStream creates the
                            // file anew under the same name.
                            using (ZipOutputStream os = new ZipOutputStream(name))
                            {
                                os.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                                os.PutNextEntry(file);

                                // Earlier content is copied into the new entry first, so the
                                // records written next follow it in the same stream.
                                if (kept.Length > 0)
                                {
                                    using (ZipFile zf = ZipFile.Read(new MemoryStream(kept)))
                                    {
                                        foreach (var ze in zf)
                                        {
                                            ze.Extract(os);
                                        }
                                    }
                                }

                                // Creates stream file
                                WriteRecords(worker, os);
                            }
                            break;
                        case OutputType.Raw:
                            // Raw mode appends, so a file left in place by a skipped rotation
                            // keeps its earlier lines.
                            using (FileStream fs = new FileStream(name, FileMode.Append))
                            {
                                // Creates stream file
                                WriteRecords(worker, fs);
                            }
                            break;
                        default:
                            throw new Exception(string.Format("Target type '{0}' is not supported.", Target));

                    }
                }
                catch (ThreadAbortException)
                {
                    // An abort from Stop lands here and is only logged at debug level.
                    logger.Debug("Abord has been accepted");
                }
                catch (Exception ex)
                {
                    logger.ErrorException(ex.Message, ex);
                }

                logger.Debug("Finished");
            }
        }
        #endregion
    }
}
