/*
 * Replays a recorded log file as if it were live NMEA traffic. Starting the handler creates a
 * low-priority worker that reads the file line by line and parses each line into a record. The
 * worker sleeps for the recorded gap between records, scaled by SpeedFactor, and then hands the
 * data to a virtual source for that record's origin. That source is registered with the caster the
 * first time it is needed. Progress reports the read position as a fraction of the file, and
 * setting it from outside makes the worker seek. Stopping aborts the worker and removes all
 * virtual sources from the caster.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using WELNEVEL.SystemEx.Extension.StreamExtensions;
using Disposable = WELNEVEL.SystemEx.Disposable;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    internal class BlackBoxSourceHandler : GnssTool.NMEA.SourceHandler
    {
        #region NLog

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region private fields

        private string _fileName = null;

        /// <summary>
        /// The position the worker last published. When Progress differs from it, the worker treats
        /// the new value as a seek request.
        /// </summary>
        private double _lastProgress = 0.0;
        private WELNEVEL.SystemEx.ThreadWorker _worker = null;
        private GnssTool.NMEA.NmeaCaster _caster = null;

        /// <summary>
        /// Serializes file changes, start and stop, so that creating and tearing down a worker
        /// never interleave.
        /// </summary>
        private volatile object _locker = new object();
        /// <summary>
        /// A paused worker waits on this monitor for up to two seconds at a time. PauseImpl pulses
        /// it so the worker wakes early and checks Status again.
        /// </summary>
        private volatile object _pauseLocker = new object();
        /// <summary>
        /// Keys are "BlackBox-" plus the record's source name. Each handler is added to the caster
        /// when created and removed on stop.
        /// </summary>
        private ConcurrentDictionary<string, GnssTool.NMEA.Sources.VirtualSourceHandler> _sources = new ConcurrentDictionary<string, GnssTool.NMEA.Sources.VirtualSourceHandler>();

        #endregion

        #region public properties

        public virtual string FileName
        {
            get { return _fileName; }
            set
            {
                lock (_locker)
                {
                    // Replay stops before the name changes. The worker reads FileName only when it
                    // opens the stream, so the new file is used from the next start.
                    if (_fileName != value)
                    {
                        base.Stop();
                        _fileName = value;
                    }
                }
            }
        }

        /// <summary>
        /// 0 plays at the recorded pace, positive values slow playback down, and negative values
        /// speed it up (see the sleep calculation in the worker).
        /// </summary>
        public virtual int SpeedFactor { get; set; }
        public virtual double Progress { get; set; }

        #endregion

        #region c-tors

        public BlackBoxSourceHandler(GnssTool.NMEA.NmeaCaster caster)
        {
            _caster = caster;
        }

        public BlackBoxSourceHandler(string name, GnssTool.NMEA.NmeaCaster caster)
            : base(name)
        {
            _caster = caster;
        }

        #endregion

        #region private methods

        protected override void Disposing()
        {
            try
            {
                base.Stop();
            }
            catch (Exception ex)
            {
                logger.ErrorException(ex.Message, ex);
            }
        }

        protected override void WriteImpl(byte[] data)
        {
            // Replay is read-only, so writing to this handler is rejected.
            throw new NotSupportedException();
        }

        protected override bool PauseImpl()
        {
            lock (_pauseLocker)
            {
                Monitor.Pulse(_pauseLocker);
            }
            return true;
        }

        protected override bool StartImpl()
        {
            lock (_locker)
            {
                _worker = new WELNEVEL.SystemEx.ThreadWorker(ThreadPriority.Lowest);
                _worker.DoWork += _worker_DoWork;
                _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
                _worker.RunWorkerAsync(null);
            }
            return true;
        }

        protected override void StopImpl()
        {
            lock (_locker)
            {
                // The field is cleared before the abort, so the completion handler and later calls
                // no longer see this worker.
                var worker = _worker;
                _worker = null;
                if (worker != null)
                {
                    worker.Abort();
                }

                // Runs even when no worker existed, so a stop always leaves the caster with no
                // BlackBox sources.
                DeleteAllSources();
            }
        }

        private GnssTool.NMEA.Sources.VirtualSourceHandler GetSource(string name)
        {
            GnssTool.NMEA.Sources.VirtualSourceHandler result;
            // If another thread adds the same name between the lookup and TryAdd, the new handler
            // is dropped and null is returned.
            if (!_sources.TryGetValue(name, out result))
            {
                result = new VirtualSourceHandlerNPC(name);
                if (_sources.TryAdd(name, result))
                {
                    _caster.AddSource(result);
                    result.Start();
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }

        private void DeleteSource(string name)
        {
            GnssTool.NMEA.Sources.VirtualSourceHandler handler;
            _sources.TryRemove(name, out handler);
            if (handler != null)
            {
                _caster.RemoveSource(handler);
                handler.Dispose();
            }
        }

        private void DeleteAllSources()
        {
            // The keys are copied to an array so that removing entries does not disturb the loop.
            foreach (var name in _sources.Keys.ToArray())
            {
                DeleteSource(name);
            }
        }

        #endregion

        #region event handlers

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs however DoWork ends, whether the file was empty, the worker was cancelled or it
            // was aborted.
            Status = GnssTool.NMEA.SourceHandlerStatus.Stopped;
        }

        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            logger.Debug("Worker started: " + Thread.CurrentThread.GetHashCode());
            try
            {
                var worker = sender as WELNEVEL.SystemEx.ThreadWorker;
                using (var stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // For an empty file the worker returns at once, and the completion handler
                    // marks the handler as Stopped.
                    if (stream.Length == 0)
                    {
                        logger.Warn("BlackBox's file is empty.");
                        return;
                    }

                    _lastProgress = 0.0;
                    Progress = _lastProgress;

                    BlackBoxRecord current = null, prev = null;
                    string line = null;
                    while (!worker.CancellationPending)
                    {
                        if (Status == GnssTool.NMEA.SourceHandlerStatus.Paused)
                        {
                            lock (_pauseLocker)
                            {
                                Monitor.Wait(_pauseLocker, 2000);
                            }
                            continue;
                        }
                        try
                        {
                            if (_lastProgress != Progress)
                            {
                                //прошлая позиция!=текущей => перемещаем поз
                                stream.Position = (int)(Progress * stream.Length);
                                current = null;
                                // The seek usually lands mid-line, so the partial line is skipped.
                                // Clearing current means no delay is computed across the jump.
                                stream.ReadLine();
                            }

                            // At the end of the file playback wraps to the start, so replay loops
                            // until cancelled.
                            if (stream.Position == stream.Length)
                            {
                                //данные закончились
                                stream.Position = 0; //переход в начало файла
                            }

                            line = stream.ReadLine();
                            // For example, position 500 in a 2000-byte file gives 0.25. Storing
                            // the same value in both fields keeps the next pass from treating it
                            // as a seek.
                            _lastProgress = (double)stream.Position / stream.Length;
                            Progress = _lastProgress;

                            prev = current;
                            current = BlackBoxRecord.Parse(line);

                            if (prev != null && current != null)
                            {
                                // For a 1000 ms gap: SpeedFactor 2 gives 1000*3 = 3000 ms, 0 gives
                                // 1000 ms, and -3 gives 1000/4 = 250 ms. A zero or negative gap,
                                // such as after a wrap, gives no sleep.
                                var span = (int)(current.Time - prev.Time).TotalMilliseconds;
                                if (SpeedFactor < 0)
                                {
                                    span /= -(SpeedFactor - 1);
                                }
                                else
                                {
                                    span *= (SpeedFactor + 1);
                                }
                                if (span > 0)
                                    Thread.Sleep(span);
                            }

                            // An unparsed line is skipped. Because it leaves current null, the gap
                            // to the next record is not timed.
                            if (current == null)
                                continue;

                            var source = this.GetSource("BlackBox-" + current.Source);
                            // Output records are written to the source and raised as sent. Input
                            // records are fed to it as read and raised as received.
                            if (current != null && current.IsOutput)
                            {
                                source.Write(current.Data);
                                this.OnSent(current.Data);
                            }
                            else
                            {
                                source.Read(current.Data);
                                this.OnReceived(current.Data);
                            }
                        }
                        catch (System.Threading.ThreadAbortException ex)
                        {
                            // Caught first so that an abort is not logged as an ordinary error by
                            // the general handler below.
                            throw ex;
                        }
                        catch (Exception ex)
                        {
                            // A failure on one line is logged, and replay continues with the next
                            // line.
                            logger.ErrorException(ex.Message, ex);
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // This is where the Abort issued by StopImpl ends the worker.
                logger.Info("Abort signal has been received.");
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                logger.TraceException(ex.Message, ex);
            }
            finally
            {
                logger.Warn("Worker finished: " + Thread.CurrentThread.GetHashCode());
            }
        }

        #endregion
    }
}
