/*
 * Turns NMEA streams from serial or file sources into navigation events for the host application.
 * On the host's start message it creates a source in the caster for each active configuration
 * marked GNSS, AIS or autopilot. The caster's callbacks feed parsed RMC, GLL, GNS and GGA fixes
 * into a smoothing stack and republish status, time, AIS VDM, raw NMEA and timeout notices through
 * the event manager. A two-second timer reads the stack and publishes fix state, course, speed,
 * altitude and position, which can be shifted by an antenna offset. Settings changes restart the
 * sources while the host runs, and disposal detaches the timer before it stops the sources, the
 * recorder and the event registration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using GnssTool.NMEA;
using GnssTool.NMEA.Formatters;
using GnssTool.NMEA.Sentences;
using GnssTool.NMEA.Sources;
using Microsoft.Windows.Controls.Ribbon;
using WELNEVEL.NAVIS.BugReporter;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS.Commons;
using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Extension.StringExtensions;
using WELNEVEL.SystemEx.Localization;
using WELNEVEL.SystemEx.WPF;
using LogManager = NLog.LogManager;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    /// <summary>
    /// Exported through MEF both as itself and as IGps, so other parts can import the running
    /// plugin instance.
    /// </summary>
    [Export]
    [Export(typeof(WELNEVEL.NAVIS.Commons.IGps))]
    public class GpsPlugin : Disposable, ISinglePlugin, IEventHandler, IPartImportsSatisfiedNotification, IGps
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Device roles a configuration can have; the member name is also used as the source name
        /// when a source is created.
        /// </summary>
        public enum NmeaDeviceTypes
        {
            GNSS,
            AIS,
            Autopilot             
        };

        /// <summary>
        /// Indexes into PUBLISHED_MESSAGES, so the order of these members must stay the same as the
        /// order of that array's strings.
        /// </summary>
        private enum PublishedMessages
        {
            NMEA,
            Position,
            Status,
            Time,
            VDM,
            Timeout,
            Error,
        };
        /// <summary>
        /// Severity derived from a GSA sentence in caster_ParsedSentence and published under the
        /// "quality" key of the status event.
        /// </summary>
        private enum GpsQuality 
        {
          Ok,
          Warning,
          Error,
          Fatal,
        }
        /// <summary>
        /// System running mode Start or Stop
        /// </summary>
        private const string NAVIS_START_MSG = "cz.welnevel.navis:start";
        /// <summary>
        /// System running mode Start or Stop
        /// </summary>
        private const string NAVIS_STOP_MSG = "cz.welnevel.navis:stop";

        #region SETTINGS
        /// <summary>
        /// Error limit for pdop value
        /// </summary>
        private const double PDOP_ERROR_LIMIT = 3.0;
        /// <summary>
        /// Warning limit for pdop value
        /// </summary>
        private const double PDOP_WARNING_LIMIT = 2.0;
        /// <summary>
        /// Limit for last setnece time in seconds
        /// </summary>
        private const int FIX_TIME_LIMIT = 3;
        /// <summary>
        /// Plugin thread period for position calculation
        /// </summary>
        private const int SENTENCE_TIMER_INTERVAL = 2000;
        /// <summary>
        /// Notification window automatic fadeout time in seconds
        /// </summary>
        private const int NOTIF_WINDOW_FADEOUT_INTERVAL = 2;
        #endregion
        /// <summary>
        /// Event names published by the plugin; each entry is looked up by casting a
        /// PublishedMessages value to int, so inserting or reordering entries changes which name
        /// each event uses.
        /// </summary>
        string[] PUBLISHED_MESSAGES = new[]  { "cz.welnevel.navis.plugins.gps:nmea", "cz.welnevel.navis.plugins.gps:position", "cz.welnevel.navis.plugins.gps:status", "cz.welnevel.navis.plugins.gps:time", "cz.welnevel.navis.plugins.gps:vdm", "cz.welnevel.navis.plugins.gps:timeout", "cz.welnevel.navis.plugins.gps:error" };

        private System.Timers.ElapsedEventHandler _sentenceTimerElapsedHandler;
        /// <summary>
        /// Guards Start, Stop and CreateSource; Start calls Stop and CreateSource while already
        /// holding it, which works because a C# lock can be re-entered by the thread that holds it.
        /// </summary>
        private volatile object _locker = new object();
        private System.Timers.Timer _sentenceTimer = null; // timer for current location and course
        /// <summary>
        /// Owns the live NMEA sources and raises ParsedSentence, CorrectSentence, Timeout and Raw;
        /// it is created in OnImportsSatisfied, so Start, Stop and UpdateHotSwapProperties must not
        /// run before that.
        /// </summary>
        private NmeaCasterNPC _caster;
        private SimpleNotify _notifWindow;
        private RelayCommand _gpsStartCommand;
        [Import("cz.welnevel.navis.MainWindowContract")]
        private System.Windows.Window _mainWin;
        /// <summary>
        /// Static, so it holds the main window from the most recently imported instance; it is null
        /// when the imported window does not implement IMainWindow.
        /// </summary>
        public static IMainWindow MainWindow;

        /// <summary>
        /// Keeps recent fixes grouped by their receiver time of day and derives smoothed position,
        /// speed and course from them. Two averages are kept: the average of the queue just before
        /// the newest epoch arrived, and the average after it, so speed and course come from the
        /// shift between them.
        /// </summary>
        private class PositionStack
        {
            #region VARIABLES

            /// <summary>
            /// Mean latitude and longitude of the queue, stamped with the middle of the time span
            /// the queue covers.
            /// </summary>
            private class AveragePosition
            {
                public Coordinate Position;
                public DateTime TimeMark;
            };
            
            /// <summary>
            /// Items are keyed by receiver time, so sentences of several types for one epoch share
            /// a single item.
            /// </summary>
            private LimitedQueue<PositionItem> _queue;
            /// <summary>
            /// Queue average taken before the newest epoch was enqueued; it is null until the queue
            /// has held at least one item when a new epoch arrives.
            /// </summary>
            private AveragePosition _lastAveragePosition;
            private AveragePosition _currentAveragePosition;
            private volatile object _locker = new object();
            private double _currentRawSpeed;
            #endregion

            #region CONSTRUCTORS
            /// <summary>
            /// Twenty items is the default smoothing depth until ApplyProperties replaces the queue
            /// with the configured PositionSmoothing size.
            /// </summary>
            public PositionStack()
                : this(20)
            {
            }

            public PositionStack(int limit)
            {
                _queue = new LimitedQueue<PositionItem>(limit);
            }
            #endregion

            #region PROPERTIES
            /// <summary>
            /// Gets information if has any valid position fix
            /// </summary>
            public bool HasFix
            {
                // A fix counts only while the newest item was created less than FIX_TIME_LIMIT (3)
                // seconds ago by the local clock, so a source that stops sending loses its fix
                // after 3 seconds even though the queue still holds items.
                get
                {
                    lock (_locker)
                    {
                        return _queue.Count > 0 && (DateTime.Now - _queue.Last().SystemTime).TotalSeconds < FIX_TIME_LIMIT;
                    }
                }
            }

            /// <summary>
            /// Gets last position item
            /// </summary>
            public PositionItem Last
            {
                // Returns null when the queue is empty.
                get { lock (_locker) { return _queue.LastOrDefault(); } }
            }

            /// <summary>
            /// NaN without a fix; otherwise the altitude stored in the newest item, which is only
            /// set by GGA or GNS sentences.
            /// </summary>
            public double Altitude
            {
                get
                {
                    lock (_locker)
                    {
                        if (!HasFix || _queue.Count == 0)
                        {
                            return double.NaN;
                        }
                        else
                            return _queue.Last().Altitude;
                    }

                }
            }

            /// <summary>
            /// Speed over ground in knots from the two stored averages. Example: the averages are
            /// 10 m apart and their time marks 2 s apart, so 10 × 1.943844 / 2 ≈ 9.72 knots. When
            /// both time marks are equal the division is by zero.
            /// </summary>
            public double Speed
            {
                get
                {
                    if (!HasFix || _lastAveragePosition == null || _currentAveragePosition == null)
                    {
                        return double.NaN;
                    }
                    else
                    {
                        if (!HasFix)
                            _currentRawSpeed = double.NaN;
                        // The comment on Distance gives the result in metres, which the knots
                        // factor on the next line relies on.
                        double d = _lastAveragePosition.Position.Distance(_currentAveragePosition.Position); //  meters
                        // 1.943844 converts metres per second to knots.
                        return d * 1.943844D  / (_currentAveragePosition.TimeMark - _lastAveragePosition.TimeMark).TotalSeconds;  // Knots                       
                    }
                }
            }


            /// <summary>
            /// Speed as reported by the receiver in the last RMC sentence, without smoothing; NaN
            /// while there is no fix, and NaN until an RMC has been added.
            /// </summary>
            public double RawSpeed
            {

                get
                {                    
                    if (HasFix)
                    {
                        return _currentRawSpeed;
                    }
                    else
                        return double.NaN;
                }
            }

            /// <summary>
            /// Bearing from the previous average to an average recomputed from the current queue;
            /// NaN when there is no fix or either stored average is still null.
            /// </summary>
            public double Course
            {
                get
                {
                    lock (_locker)
                    {
                        if (!HasFix || _lastAveragePosition == null || _currentAveragePosition == null)
                        {
                            return double.NaN;
                        }
                        else
                            return _lastAveragePosition.Position.Bearing(GetAveragePosition(_queue).Position);
                    }
                }
            }
            #endregion

            #region METHODS
            /// <summary>
            /// Replaces the queue with an empty one of the new size, so all earlier history is
            /// dropped; the stored averages are left as they are.
            /// </summary>
            public void SetNewQueue(int limit)
            {
                _queue = new LimitedQueue<PositionItem>(limit);
            }

            /// <summary>
            /// Empties the queue, which makes HasFix false at once; the stored averages and raw
            /// speed are not cleared.
            /// </summary>
            public void Reset()
            {
                lock (_locker)
                {
                    _queue.Clear();
                }
            }

            /// <summary>
            /// RMC gives position, time and the receiver's speed; a sentence whose status is not
            /// active operation is ignored. The throw rejects a null formatter only.
            /// </summary>
            public void Add(RMCFormatter rmc)
            {                
                if(rmc == null)
                    throw new ArgumentNullException("rmc");
                if (rmc.Status != NMEAStatus.Activeoperation)
                    return;
                AddPosition(new Coordinate(rmc.Longitude, rmc.Latitude), rmc.Date.TimeOfDay, rmc.Speed);
            }

            /// <summary>
            /// GLL gives position and time only; like RMC, an inactive status means the sentence is
            /// skipped.
            /// </summary>
            public void Add(GLLFormatter gll)
            {
                if (gll == null)
                    throw new ArgumentNullException("gll");
                if (gll.Status != NMEAStatus.Activeoperation)
                    return;
                AddPosition(new Coordinate(gll.Longitude, gll.Latitude), gll.Time.TimeOfDay);
            }

            /// <summary>
            /// A GNS fix is taken when at least one of its two mode fields, GLONASS or GPS, is not
            /// one of the three listed search modes; if both are in that set, the sentence adds
            /// nothing.
            /// </summary>
            public void Add(GNSFormatter gns)
            {
                if (gns == null)
                    throw new ArgumentNullException("gns");

                // Starts false and is set by either switch; the second switch can only set it,
                // never clear it, so one usable mode is enough.
                bool isValid = false;
                switch (gns.GlonassMode)
                {
                    case GNSFormatter.TMode.AutonomousNavigation:
                    case GNSFormatter.TMode.RTKSearch:
                    case GNSFormatter.TMode.PPPSearch:
                        break;
                    default:
                        isValid = true;
                        break;
                }

                switch (gns.GpsMode)
                {
                    case GNSFormatter.TMode.AutonomousNavigation:
                    case GNSFormatter.TMode.RTKSearch:
                    case GNSFormatter.TMode.PPPSearch:
                        break;
                    default:
                        isValid = true;
                        break;
                }

                if (isValid)
                {
                    AddPosition(new Coordinate(gns.Longitude, gns.Latitude), gns.Altitude, gns.Time.TimeOfDay, double.NaN);
                }
            }

            /// <summary>
            /// GGA supplies position, altitude and time; qualities listed here are skipped, and any
            /// other quality adds the fix.
            /// </summary>
            public void Add(GGAFormatter gga)
            {
                if (gga == null)
                    throw new ArgumentNullException("gga");
                
                switch (gga.Quality)
                {
                    case GGAFormatter.TQuality.AutonomousNavigation:
                    case GGAFormatter.TQuality.RTKSearch:
                    case GGAFormatter.TQuality.PPPSearch:
                        break;
                    default:
                        AddPosition(new Coordinate(gga.Longitude, gga.Latitude), gga.Altitude, gga.Time.TimeOfDay, double.NaN);
                        break;
                }
                                                
            }

            /// <summary>
            /// Overload for sentences without altitude; NaN altitude leaves the item's stored
            /// altitude unchanged.
            /// </summary>
            private void AddPosition(Coordinate position, TimeSpan time, double rawSpeed = double.NaN)
            {
                AddPosition(position, double.NaN, time, rawSpeed);
            }

            /// <summary>
            /// Merges a fix into the item for its time mark or starts a new item, then refreshes
            /// the current average. Example: RMC and GGA for 12:00:01 both reach this method; the
            /// first creates the item and the second finds it and adds altitude to the same item.
            /// </summary>
            private void AddPosition(Coordinate position, double altitude, TimeSpan time, double rawSpeed)
            {                             
                PositionItem positionItem;                
                lock (_locker)
                {
                    // Rejects coordinates above 360 in either axis before they can affect the
                    // averages; negative values are not checked.
                    if (position.Latitude > 360 || position.Longitude > 360)
                    {                        
                        logger.Error("Skip invalid position lat={0} lon={1}", position.Latitude, position.Longitude);
                        return;
                    }
                    // Finds queued items whose receiver time equals this one; there should be at
                    // most one.
                    var existing = _queue.Where((i) => i.Time == time);
                    // A new epoch: the average taken from the queue before the new item is added
                    // becomes the previous average used by Speed and Course.
                    if (existing.Count() == 0)
                    {
                        // time marks are different                        
                        _lastAveragePosition = GetAveragePosition(_queue);
                        positionItem = new PositionItem(time);
                        _queue.Enqueue(positionItem);
                    }
                    else if (existing.Count() == 1)
                    {
                        // Same epoch from another sentence type: the position in the existing item
                        // is overwritten, and the previous average stays untouched.
                        positionItem = existing.First();
                    }
                    else
                        throw new InvalidOperationException("Item time marks must be unique.");                    
                    
                    positionItem.AddPosition(position, time);
                    if (!double.IsNaN(altitude))
                    {
                        positionItem.AddAltitude(altitude, time);
                    }

                    // Recomputed after every accepted fix, including repeats of the same epoch.
                    _currentAveragePosition = GetAveragePosition(_queue);                    
                    // Only RMC passes a real raw speed, so other sentences keep the last reported
                    // value.
                    if (!double.IsNaN(rawSpeed))
                        _currentRawSpeed = rawSpeed;
                }

            }

            /// <summary>
            /// Returns null for an empty queue. The time mark is the newest item's time minus half
            /// the span. Example: items at 12:00:00 and 12:00:10 give a 10 s span and a time mark
            /// of 12:00:05; one item alone gives a span of 0 and its own time.
            /// </summary>
            private AveragePosition GetAveragePosition(IEnumerable<PositionItem> collection)
            {
                if (collection.Count() == 0)
                    return null;
                return new AveragePosition()
                {
                    Position = new Coordinate()
                    {
                        Latitude = collection.Average((i) => i.Position.Latitude),                        
                        Longitude = collection.Average((i) => i.Position.Longitude)
                    },
                    TimeMark = collection.Last().AbsoluteTime.AddSeconds(-GetCollectionDeltaTime(collection) / 2)
                };
            }

            /// <summary>
            /// Seconds between the first and last items in queue order; 0 with fewer than two
            /// items.
            /// </summary>
            private double GetCollectionDeltaTime(IEnumerable<PositionItem> collection)
            {
                if (collection.Count() < 2)
                    return 0;
                return (collection.Last().AbsoluteTime - collection.First().AbsoluteTime).TotalSeconds;
            }
            #endregion          
        }

        /// <summary>
        /// One receiver epoch: the time of day from the sentence, the position and altitude
        /// collected for it, and the local time the item was created.
        /// </summary>
        private class PositionItem
        {
            #region VARIABLES
            private Coordinate _coordinate;
            private double _altitude;
            #endregion

            #region CONSTRUCTORS
            /// <summary>
            /// Builds an absolute time from today's local date plus the sentence time of day. If
            /// that lies in the future, the epoch is taken to belong to yesterday. Example: a
            /// 23:59:58 sentence handled at 00:00:01 ends up dated the previous day.
            /// </summary>
            public PositionItem(TimeSpan time)
            {
                Time = time;
                AbsoluteTime = DateTime.Today.AddSeconds(time.TotalSeconds);
                SystemTime = DateTime.Now;
                if (DateTime.Now < AbsoluteTime)
                {
                    AbsoluteTime = AbsoluteTime.AddDays(-1);
                }
            }
            #endregion

            #region PROPERTIES
            public DateTime AbsoluteTime { get; private set; }
            public DateTime SystemTime { get; private set; }
            public TimeSpan Time { get; private set; }
            public Coordinate Position { get { return _coordinate; } }
            public double Altitude { get { return _altitude; } }
            #endregion

            #region METHODS
            /// <summary>
            /// The time check keeps a position from being written into an item for a different
            /// epoch.
            /// </summary>
            public void AddPosition(Coordinate position, TimeSpan time)
            {
                if (Time != time)
                    throw new ArgumentOutOfRangeException("The time marks must be equals");
                _coordinate = position;
            }

            /// <summary>
            /// Same time check as AddPosition; altitude stays 0 until this is called.
            /// </summary>
            public void AddAltitude(double altitude, TimeSpan time)
            {
                if (Time != time)
                    throw new ArgumentOutOfRangeException("The time marks must be equals");
                _altitude = altitude;
            }
            #endregion
        }

        /// <summary>
        /// The handler is kept in a field so Dispose can detach the same delegate that
        /// OnImportsSatisfied attached.
        /// </summary>
        public GpsPlugin()
        {
            _sentenceTimerElapsedHandler = new System.Timers.ElapsedEventHandler(SentenceTimer_Elapsed);
        }

        /// <summary>
        /// The timer is stopped whether or not disposing is set. Setting _isDisposing first makes a
        /// tick that is already running skip its work and not turn the timer back on.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            logger.Info((string)null);
            _isDisposing = true;
            try
            {
                // The field is cleared before the timer is shut down, so nothing else can pick it
                // up while it is being closed.
                System.Timers.Timer temp = _sentenceTimer;
                _sentenceTimer = null;
                if (temp != null)
                {
                    temp.Elapsed -= _sentenceTimerElapsedHandler;
                    temp.Stop();
                    temp.Close();
                    temp.Dispose();
                }
            }
            catch (Exception ex0)
            {
                logger.ErrorException(ex0.Message, ex0);
            }

            // Managed teardown: the notification window, the sources, the recorder and the event
            // registration. Each step has its own try block, so one failure is logged and the
            // remaining steps still run.
            if (disposing)
            {
                if (_notifWindow != null)
                {
                    _notifWindow.RemoveDelayTimer();
                    _notifWindow.Close();
                }

                try
                {
                    Stop();
                }
                catch (Exception ex1)
                {
                    logger.ErrorException(ex1.Message, ex1);
                }

                try
                {
                    BlackBox.Dispose();
                }
                catch (Exception ex2)
                {
                    logger.ErrorException(ex2.Message, ex2);
                }

                try
                {
                    _eventManager.ReleaseEventHandler(this);
                }
                catch (Exception ex3)
                {
                    logger.ErrorException(ex3.Message, ex3);
                }

                
            }
        }

        /// <summary>
        /// Called by MEF once the imports are set. The order matters: BlackBox and _caster must
        /// exist before ApplyProperties or Start can run, and the start and stop messages are
        /// registered so NotifyEvent receives them. Any failure is logged and rethrown.
        /// </summary>
        public void OnImportsSatisfied()
        {
            try
            {
                logger.Info("+");
                _properties.Updated += new EventHandler(properties_Updated);
                MainWindow = _mainWin as IMainWindow;

                _eventManager.RegisterEvent(this, NAVIS_START_MSG);
                _eventManager.RegisterEvent(this, NAVIS_STOP_MSG);

                logger.Info("+ BlackBox");
                // The recorder receives every raw byte block from the caster through caster_Raw.
                BlackBox = new BlackBoxRecorder();

                logger.Info("+ caster");
                _caster = new NmeaCasterNPC();
                _caster.ParsedSentence += new NmeaEventHandler<Sentence>(caster_ParsedSentence);
                _caster.CorrectSentence += new NmeaEventHandler<string>(caster_CorrectSentence);
                _caster.Timeout += new NmeaEventHandler<bool>(caster_Timeout);
                _caster.Raw += new NmeaEventHandler<byte[]>(caster_Raw);
                logger.Info("+ UpdateHotSwap");

                // Publishes position every SENTENCE_TIMER_INTERVAL ms from construction on, even
                // before any source is started; without a fix the event only carries fix = false.
                _sentenceTimer = new System.Timers.Timer();
                _sentenceTimer.Elapsed += _sentenceTimerElapsedHandler;
                _sentenceTimer.Interval = SENTENCE_TIMER_INTERVAL;
                _sentenceTimer.AutoReset = true;
                _sentenceTimer.Enabled = true;                
                // Connects the ribbon start button to GpsStartCommand; the cast assumes the
                // control registered for StartGpsCommandBtn is a RibbonButton.
                _notifWindow = new SimpleNotify();
                _notifWindow.SetFadeoutDelay(NOTIF_WINDOW_FADEOUT_INTERVAL);
                (MenuControl.GetMenuControl(typeof(StartGpsCommandBtn)).Control as RibbonButton).Command =
                    GpsStartCommand;
            logger.Info("-");
            }
            catch (Exception ex)
            {
                logger.ErrorException(null, ex);
                throw;
            }
            
        }

        /// <summary>
        /// The queue size changes only here, so a change to PositionSmoothing reaches the stack
        /// only when the host starts or settings are applied while it runs.
        /// </summary>
        private void ApplyProperties()
        {
            _positionStack.SetNewQueue(_properties.PositionSmoothing);
            UpdateHotSwapProperties();
        }

        /// <summary>
        /// Changes are applied only while the host is in the started state; otherwise they wait for
        /// the next start message. Failures are shown to the user instead of being thrown.
        /// </summary>
        private void properties_Updated(object sender, EventArgs e)
        {
            if (_isNavisStarted)
            {
                try
                {
                    Stop();
                    ApplyProperties();
                    Start();
                }
                catch (Exception ex)
                {
                    NotifyGPSError(ex.Message);
                }
            }
            
        }

        /// <summary>
        /// Pushes settings that can change without replacing objects: the recorder time loop, the
        /// caster timeout and checksum switch, and the antenna calibration flag.
        /// </summary>
        private void UpdateHotSwapProperties()
        {
            if (_properties != null)
            {
                BlackBox.TimeLoop = _properties.BlackBoxTimeLoop;
                _caster.TimeoutInterval = _properties.Timeout;
                _caster.IsChecksumEnabled = _properties.IsChecksumEnabled;
                _isAntenaCalibrationEnabled = _properties.IsAntenaCalibrationEnabled;
            }
                       
        }

        #region PROPERTIES

        /// <summary>
        /// The full type name also serves as Id.
        /// </summary>
        public string Name
        {
            get { return this.GetType().FullName; }
        }

        public string Title
        {
            get { return TH.Localise(TH.TITLE); } 
        }

        public string Description
        {
            get { return null; }
        }

        public System.Drawing.Bitmap Icon
        {
            get { return null; }
        }

        public string Version
        {
            get { return null; }
        }

        public PluginDependence[] Dependencies
        {
            get { return null; }
        }

        public string Id { get { return Name; } }

        #endregion

        #region METHODS

        #region IEventHandler Members
        /// <summary>
        /// Reacts only to the host's start and stop messages and tracks them in _isNavisStarted,
        /// which properties_Updated checks.
        /// </summary>
        public void NotifyEvent(IPluginInfo sender, PluginEvent e)
        {
            switch (e.Name)
            {
                case NAVIS_START_MSG:
                    ApplyProperties();
                    Start();
                    _isNavisStarted = true;
                    break;
                case NAVIS_STOP_MSG:
                    Stop();
                    _isNavisStarted = false;
                    break;
                default:
                    // Any other event name is treated as a programming error, since only the two
                    // messages above are registered.
                    throw new ApplicationException("Unhadled message:" + e.Name);
            }
        }
        #endregion

        /// <summary>
        /// Lists the active configurations for the start notice, each with a leading space, and
        /// serial ones with their baud rate. Example: an active serial device "GPS" at 4800 and an
        /// active file device "Log" give " GPS (4800) Log". The result is empty when nothing is
        /// active.
        /// </summary>
        public string GetPortNames()
        {
            string args = string.Empty;
            foreach (var d in APluginProperties<GpsPluginProperties>.Instance.Configs.ToArray())
            {
                bool isUsed = d.IsActive && (d.IsGNSS || d.IsAIS || d.IsAutoPilot);
                string name;
                 if (d.Configuration is SerialSourceConfig)
                {
                    name = string.Format("{0} ({1})", d.Name, (d.Configuration as SerialSourceConfig).BaudRate);
                }
                 else
                 {
                     name = string.Format("{0}", d.Name);
                 }
                if (isUsed)
                    args += " " + name;
            }
            return args;
        }
        /// <summary>
        /// Tears down existing sources, then creates one for each active configuration marked GNSS,
        /// AIS or autopilot, all under _locker.
        /// </summary>
        public void Start()
        {
            logger.Info("+");
            
            lock (_locker)
            {
                // Starting always begins from a clean state, so calling Start twice does not leave
                // the earlier sources open.
                Stop();
                foreach (var d in APluginProperties<GpsPluginProperties>.Instance.Configs.ToArray())
                {
                    bool isUsed = d.IsActive && (d.IsGNSS || d.IsAIS || d.IsAutoPilot);
                    if (isUsed)
                        CreateSource(GetDeviceType(d), d);
                }                
            }

            logger.Info("-"); 
        }

        /// <summary>
        /// Disposes and removes every caster source, then clears the position stack, so HasFix is
        /// false until new data arrives.
        /// </summary>
        public void Stop()
        {
            logger.Info("+");
            lock (_locker)
            {                
                // Sources are disposed before ClearSources removes them from the caster.
                _caster.Sources.ForEach((sh) => sh.Dispose());
                logger.Info("+ClearSources");
                _caster.ClearSources();
                // Forces a collection and waits for finalizers while still holding the lock, so
                // Stop blocks until that finishes.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                logger.Info("-ClearSources");
            }
            // Runs outside _locker; the stack uses its own lock.
            _positionStack.Reset();
            logger.Info("-"); 
        }

        public IEnumerable<DevConfig> GetGpsDevices()
        {
            return APluginProperties<GpsPluginProperties>.Instance.Configs.Where((c) => c.IsGNSS);
        }

        /// <summary>
        /// A configuration flagged for several roles takes the first match in the order GNSS, AIS,
        /// autopilot.
        /// </summary>
        private NmeaDeviceTypes GetDeviceType(DevConfig cfg)
        {
            if(cfg.IsGNSS)
                return NmeaDeviceTypes.GNSS;
            if(cfg.IsAIS)
                return NmeaDeviceTypes.AIS;
            if (cfg.IsAutoPilot)
                return NmeaDeviceTypes.Autopilot;

            throw new InvalidOperationException("NmeaDeviceType cannot be determined");
        }

        /// <summary>
        /// Accepts null, so callers can pass a lookup result directly.
        /// </summary>
        private void DestroySource(SourceHandler source)
        {
            if (source != null)
            {
                source.Dispose();
                _caster.RemoveSource(source);                
            }
        }

        /// <summary>
        /// Builds and starts a source for one configuration, registers it with the caster and
        /// returns it. On any failure it logs, shows a localised open error naming the port or
        /// file, and returns null.
        /// </summary>
        private SourceHandler CreateSource(NmeaDeviceTypes device, DevConfig config)
        {
            lock (_locker)
            {
                SourceHandler ret = null;
                // The device type name is the source name, so the lookup below finds any earlier
                // source created for the same type.
                string name = device.ToString();

                // Any source that SourceHandler.GetSource returns for this name is disposed and
                // removed before the new one is made.
                DestroySource(SourceHandler.GetSource(name));

                // Log creating
                string cfgInfo = string.Empty;
                // cfgInfo is filled before each constructor runs, so the error notice can say
                // which port or file failed.
                try
                {
                    if (config.Configuration is SerialSourceConfig)
                    {
                        cfgInfo = string.Format("port {0} ({1})", (config.Configuration as SerialSourceConfig).Port, (config.Configuration as SerialSourceConfig).BaudRate);
                        ret = new SerialSourceHandlerNPC(name, (SerialPortConfig)config.Configuration);
                    }
                    else if (config.Configuration is FileSourceConfig)
                    {
                        cfgInfo = string.Format("file {0}", (config.Configuration as FileSourceConfig).InputFile);
                        FileSourceConfig fileCfg = (FileSourceConfig)config.Configuration;                        
                        var file = fileCfg.InputFile.EvaluateEnvironmentVariables();
                        
                        ret = new FileSourceHandlerNPC(name, file, fileCfg.Delay, fileCfg.Count);
                    }
                    else if (config.Configuration is BlackBoxSourceConfig)
                    {
                        // Black box configurations always end in the catch block below with an
                        // error notice.
                        cfgInfo = "BlackBox";
                        throw new NotSupportedException("BlackBox source is not implemented yet.");
                    }
                    else
                    {
                        throw new InvalidOperationException("Uknown config type");
                    }
                    // Create a source
                                       
                    if (ret != null)
                    {
                        ret.Start();
                        _caster.AddSource(ret);
                    } 
                }
                catch (Exception ex)
                {
                    // A source that threw during Start is not returned, though it may already have
                    // been constructed.
                    ret = null;
                    logger.ErrorException(ex.Message, ex);
                    NotifyGPSError(TH.Localise(TH.ErrorOpen) + " " + cfgInfo);
                }

                return ret;
            }
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher, so callers on other threads wait until the red
        /// alert has been set up.
        /// </summary>
        private void NotifyGPSError(string message)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _notifWindow.Message = "Error\n" + message;
                _notifWindow.Background = Brushes.Red;
                _notifWindow.BeginAlert();
                _notifWindow.SetFadeoutDelay(5);
                _notifWindow.EndAlert();
            }));
        }

        /// <summary>
        /// Moves the antenna position by a calibration offset that is rotated with the vessel's
        /// course. Example: X = 3, Y = 4 gives a 5 m offset at atan2(3, 4) ≈ 36.87°; with course 90
        /// the point is moved 5 along 126.87°.
        /// </summary>
        private Coordinate ApplyCalibrations(Coordinate coordinate, double course)
        {
            // Without a course the offset cannot be rotated, so an unchanged copy is returned.
            if (double.IsNaN(course))
                return new Coordinate(coordinate);
            var calOffestX = APluginProperties<GpsPluginProperties>.Instance.Calibration.X;
            var calOffestY = APluginProperties<GpsPluginProperties>.Instance.Calibration.Y;

            if (calOffestX == 0 && calOffestY == 0)
                return new Coordinate(coordinate);

            
            // The angle is measured from the Y axis towards X, matching a bearing, which is why
            // the course can simply be added.
            var offset = Math.Sqrt(calOffestX * calOffestX + calOffestY * calOffestY);
            var oldAngle = Math.Atan2(calOffestX, calOffestY) * 180 / Math.PI;
            var newAngle = oldAngle + course;
            return coordinate.TranslateByDegree(offset, newAngle);
            
        }

        private double GetAngle(double course)
        {
            double newAngle = 360 - course + 90;
            return newAngle < 360 ? newAngle : newAngle - 360;
        }
        /// <summary>
        /// Every raw block is recorded under the name of the source it came from.
        /// </summary>
        private void caster_Raw(SourceHandler sender, byte[] e)
        {
            BlackBox.Record(sender.Name, e);
        }
        /// <summary>
        /// Publishes the timeout event with the source name and the caster's status flag.
        /// </summary>
        private void caster_Timeout(SourceHandler sender, bool e)
        {
            if (sender == null)
                throw new ArgumentNullException("sender");

            PluginEvent eventMsg = new PluginEvent(PUBLISHED_MESSAGES[(int)PublishedMessages.Timeout]);
            eventMsg.Data.Add("Source", sender.Name);
            eventMsg.Data.Add("Status", e);
            _eventManager.RaiseEvent(this, eventMsg);
        }

        /// <summary>
        /// Republishes each correct sentence text under the NMEA event name.
        /// </summary>
        private void caster_CorrectSentence(SourceHandler sender, string e)
        {
            if (sender == null)
                throw new ArgumentNullException("sender");
            if (e == null)
                throw new ArgumentNullException("e");

            PluginEvent eventMsg = new PluginEvent(PUBLISHED_MESSAGES[(int)PublishedMessages.NMEA]);
            eventMsg.Data.Add("nmea", e);
            _eventManager.RaiseEvent(this, eventMsg);
        }

        /// <summary>
        /// Sorts parsed sentences by formatter name: position sentences feed the stack, and status,
        /// time and VDM sentences become events. Exceptions are logged and not rethrown, so one bad
        /// sentence does not reach the caster. Formatters not listed below are ignored.
        /// </summary>
        private void caster_ParsedSentence(SourceHandler sender, Sentence e)
        {
            try
            {
                if (sender == null)
                    throw new ArgumentNullException("sender");
                if (e == null)
                    throw new ArgumentNullException("e");

                // Sentences that do not implement IApprovedSentenceFields are skipped entirely.
                IApprovedSentenceFields approvedSentence = e as IApprovedSentenceFields;
                if (approvedSentence != null)
                {
                    switch (approvedSentence.Formatter)
                    {
                        // RMC only updates the stack; its position is published later by the
                        // timer.
                        case "RMC":
                            {

                                _positionStack.Add(new RMCFormatter(e as ParametricSentence));                                
                            }
                            break;
                        // GNS also publishes its satellite count as a status event.
                        case "GNS":
                            {
                                GNSFormatter gns = new GNSFormatter(e as ParametricSentence);
                                _positionStack.Add(gns);
                                var posEventMsg = new PluginEvent(PUBLISHED_MESSAGES[(int)PublishedMessages.Status]);
                                posEventMsg.Data.Add("satelitesCnt", gns.TotalSatellites);
                                _eventManager.RaiseEvent(this, posEventMsg);
                            }
                            break;
                        case "GLL":
                            {
                                _positionStack.Add(new GLLFormatter(e as ParametricSentence));
                            }
                            break;
                        // The GGA quality is kept in FixQuality so that later GSA status events
                        // can report it.
                        case "GGA":
                            {
                                GGAFormatter gga = new GGAFormatter(e as ParametricSentence);
                                FixQuality = gga.Quality;
                                _positionStack.Add(gga);
                                PluginEvent posEventMsg = new PluginEvent(PUBLISHED_MESSAGES[(int)PublishedMessages.Status]);
                                posEventMsg.Data.Add("satelitesCnt", (int)gga.SatelitesCount);
                                _eventManager.RaiseEvent(this, posEventMsg);
                            }
                            break;
                        // Publishes the receiver date with the local time at which it was handled,
                        // so receivers can compare the two clocks.
                        case "ZDA":
                            {
                                ZDAFormatter zda = new ZDAFormatter(e as ParametricSentence);
                                PluginEvent timeEventMsg = new PluginEvent(PUBLISHED_MESSAGES[(int)PublishedMessages.Time]);
                                timeEventMsg.Data.Add("datetime", zda.Date);
                                timeEventMsg.Data.Add("systemtime", DateTime.Now);
                                _eventManager.RaiseEvent(this, timeEventMsg);
                            }
                            break;
                        // Quality levels: a 2D fix is Fatal; automatic mode without a 3D fix, or
                        // PDOP or HDOP above 3, is Error; PDOP or HDOP above 2 is Warning;
                        // anything else is Ok. Example: 3D fix, PDOP 2.5, HDOP 1.2 gives Warning.
                        // In the Error test, && binds tighter than ||.
                        case "GSA":
                            {
                                GSAFormatter gsa = new GSAFormatter(e as ParametricSentence);                                
                                GpsQuality quality;
                                if (gsa.FixMode == GSAFormatter.TFixMode.Fix2D)
                                {
                                    quality = GpsQuality.Fatal;
                                }
                                else if (gsa.Mode == GSAFormatter.TOperatingMode.Automatic && gsa.FixMode != GSAFormatter.TFixMode.Fix3D ||
                                          gsa.PDOP > PDOP_ERROR_LIMIT ||
                                          gsa.HDOP > PDOP_ERROR_LIMIT)
                                {
                                    quality = GpsQuality.Error;                                    
                                }
                                else if (gsa.PDOP > PDOP_WARNING_LIMIT ||
                                         gsa.HDOP > PDOP_WARNING_LIMIT)
                                    quality = GpsQuality.Warning;
                                else
                                {
                                    quality = GpsQuality.Ok;
                                }

                                // FixQuality comes from the most recent GGA and keeps its default
                                // value until a GGA has arrived.
                                PluginEvent posEventMsg = new PluginEvent(PUBLISHED_MESSAGES[(int)PublishedMessages.Status]);
                                posEventMsg.Data.Add("quality", quality);
                                posEventMsg.Data.Add("fix", FixQuality);
                                posEventMsg.Data.Add("mode", gsa.Mode);
                                posEventMsg.Data.Add("fixmode", gsa.FixMode);
                                posEventMsg.Data.Add("hdop", gsa.HDOP);
                                posEventMsg.Data.Add("pdop", gsa.PDOP);
                                posEventMsg.Data.Add("vdop", gsa.VDOP);
                                _eventManager.RaiseEvent(this, posEventMsg);
                            }
                            break;
                        // The encapsulation group is attached only when the sentence is one; the
                        // event always carries the source name.
                        case "VDM":
                            {
                                PluginEvent vdmEventMsg = new PluginEvent(PUBLISHED_MESSAGES[(int)PublishedMessages.VDM]);
                                vdmEventMsg.Data.Add("Source", sender.Name);
                                if (e is EncapsulationGroup)
                                {
                                    vdmEventMsg.Data.Add("EncapsulationGroup", e);
                                }
                                _eventManager.RaiseEvent(this, vdmEventMsg);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Plugin failed to publish message. Sentence=" + e.ToString(), ex);
            }
        }
        #region [EVENTS]

        /// <summary>
        /// Publishes the position event once per timer period. The timer is switched off while the
        /// event is built and raised, so a slow subscriber cannot cause overlapping ticks.
        /// </summary>
        private void SentenceTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_isDisposing)
                return;
            System.Timers.Timer timer = (System.Timers.Timer)sender;
            // A tick that arrives while the timer is switched off does nothing.
            if (!timer.Enabled)
                return;


            try
            {
                try
                {
                    // Disabled inside the try, so the finally block below always turns it back on
                    // unless disposal has begun.
                    timer.Enabled = false;                        
                    PluginEvent eventMsg = new PluginEvent(PUBLISHED_MESSAGES[(int)PublishedMessages.Position]);
                    eventMsg.Data.Add("fix", _positionStack.HasFix);
                    if (_positionStack.HasFix)
                    {
                        eventMsg.Data.Add("course", _positionStack.Course);
                        eventMsg.Data.Add("speed", _positionStack.Speed);
                        eventMsg.Data.Add("rawSpeed", _positionStack.RawSpeed);
                        eventMsg.Data.Add("altitude", _positionStack.Altitude);
                        PositionItem lastPosition = _positionStack.Last;
                        if (lastPosition != null)
                        {
                            // Calibration uses the smoothed course, while the position comes from
                            // the newest item, not from the average.
                            Coordinate position = _isAntenaCalibrationEnabled ? ApplyCalibrations(lastPosition.Position, _positionStack.Course) : lastPosition.Position;
                            eventMsg.Data.Add("latitude", position.Latitude);
                            eventMsg.Data.Add("longitude", position.Longitude);
                            eventMsg.Data.Add("gpstime", lastPosition.AbsoluteTime);
                            eventMsg.Data.Add("systemtime", lastPosition.SystemTime);
                        }
                    }                        
                    _eventManager.RaiseEvent(this, eventMsg);
                }
                catch (Exception ex)
                {
                    logger.ErrorException(ex.Message, ex);
                }
            }
            finally
            {
                // Switching the timer back on after Dispose has started would revive a timer that
                // is being closed; errors here are ignored.
                if (!_isDisposing)
                {
                    try
                    {
                        timer.Enabled = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion
        #endregion

        #region FIELDS
        /// <summary>
        /// Starts with the default depth of 20 until ApplyProperties resizes it.
        /// </summary>
        private PositionStack _positionStack = new PositionStack();
        private bool _isDisposing = false;
        private bool _isNavisStarted = false;
        /// <summary>
        /// Last GGA quality, kept between sentences for GSA status events.
        /// </summary>
        private GnssTool.NMEA.Formatters.GGAFormatter.TQuality FixQuality { get; set; }
        private bool _isAntenaCalibrationEnabled = false;
        #endregion

        /// <summary>
        /// Gives other parts of the assembly access to the live caster and its sources.
        /// </summary>
        internal NmeaCasterNPC Caster { get { return _caster; } }

        internal BlackBoxRecorder BlackBox {get;private set;}

        #region [COMMANDS]
        /// <summary>
        /// Created once and reused, so the ribbon button stays bound to the same command.
        /// </summary>
        public ICommand GpsStartCommand
        {
            get
            {
                if (this._gpsStartCommand == null)
                    this._gpsStartCommand = new RelayCommand((param) => GpsStartCommandImpl());

                return this._gpsStartCommand;
            }


        }
        
        /// <summary>
        /// Shows the start notice on the UI thread, runs Start on the calling thread, then closes
        /// the notice. With no active configuration it shows the not-connected text, but Start
        /// still runs.
        /// </summary>
        private void GpsStartCommandImpl()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var portNames = GetPortNames();
                this._notifWindow.Background = Brushes.Beige;
                if (string.IsNullOrEmpty(portNames))
                {
                    this._notifWindow.Message = TH.Localise(TH.GPS_NOT_CONNECTED);
                }
                else
                {
                    this._notifWindow.Message = TH.Localise(TH.START_GPS_ON_PORT) + portNames;
                }
                this._notifWindow.BeginAlert();
            }));

            // Runs outside the dispatcher, so when this is invoked from the ribbon on the UI
            // thread the window stays blocked until all sources have opened.
            Start();

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this._notifWindow.EndAlert();
            }));
        }
        #endregion
        #region [PROXIES]        
        /// <summary>
        /// Set by MEF before OnImportsSatisfied runs; every event in this class is raised and
        /// registered through it.
        /// </summary>
        [Import(typeof(IPluginEventManager))]
        private IPluginEventManager _eventManager = null;
        /// <summary>
        /// Imported settings whose Updated event restarts the sources while the host runs.
        /// </summary>
        [Import]
        private GpsPluginProperties _properties = null;
        #endregion

        /// <summary>
        /// Exposes the same notification window used for start notices and error alerts.
        /// </summary>
        internal SimpleNotify NotificationWindow
        {
            get
            {
                return _notifWindow;
            }
        }
    }
}
