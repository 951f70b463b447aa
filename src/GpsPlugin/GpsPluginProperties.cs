/*
 * Holds the settings of the GPS plugin and exposes them for data binding through property-change
 * notifications inherited from APluginProperties. MEF creates the instance through the Export
 * attribute and injects the plugin's info into a private field. The constructor builds the
 * settings UI around this same instance, then assigns defaults through the property setters. The
 * Timeout and BlackBoxTimeLoop setters clamp values to their minimums. GpsCalibration carries an
 * X, Y, Z calibration offset that notifies on each change.
 */
using NLog;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Controls;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.SystemEx.Localization;
using WELNEVEL.SystemEx;
using System.Windows;
using WELNEVEL.NAVIS.Commons;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    [Export]
    public class GpsPluginProperties : APluginProperties<GpsPluginProperties>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These are the floors used by the Timeout and BlackBoxTimeLoop setters. The constructor
        /// also uses them as the default values.
        /// </summary>
        public const int MIN_TIMEOUT = 2;
        public const int MIN_BLACK_BOX_TIME_LOOP = 600;

        /// <summary>
        /// MEF fills this field when the object is composed. Before composition it stays null, and
        /// GetPluginInfo returns null.
        /// </summary>
        [Import(typeof(GpsPlugin))]
        private IPluginInfo _pluginInfo = null;
        private GpsPluginProperiesUI _control;
        private ObservableCollection<DevConfig> _configs = new ObservableCollection<DevConfig>();
        private int _timeout;
        private int _blackBoxTimeLoop;
        private bool _isChecksumEnabled;
        private bool _isAntenaCalibrationEnabled;

        public SerialSourceConfig _serial;
        public FileSourceConfig _file;
        public BlackBoxSourceConfig _blackBox;

        /// <summary>
        /// Defaults go through the setters rather than the fields, so clamping and change
        /// notification apply from the start. The control is created first with this instance, so
        /// it already exists when those notifications are raised.
        /// </summary>
        public GpsPluginProperties()
        {
            _control = new GpsPluginProperiesUI(this);
            Timeout = MIN_TIMEOUT;
            BlackBoxTimeLoop = MIN_BLACK_BOX_TIME_LOOP;
            IsChecksumEnabled = false;
            IsAntenaCalibrationEnabled = false;
            Calibration = new GpsCalibration();
            PositionSmoothing = 20;
        }

        public override IPluginInfo GetPluginInfo()
        {
            return _pluginInfo;
        }

        public override UserControl GetControl()
        {
            return _control;
        }

        public ObservableCollection<DevConfig> Configs
        {
            get { return _configs; }
            // Replacing the whole collection raises a notification for Configs. Bindings can then
            // switch to the new instance, because changes to the old one would no longer reach
            // them.
            set
            {
                _configs = value;
                OnPropertyChanged(() => Configs);
            }
        }

        public int Timeout
        {
            get
            {
                return _timeout;
            }

            // A value below MIN_TIMEOUT is raised to it instead of being rejected. For example, 1
            // or -5 becomes 2, while 5 is stored as 5. A notification is raised in either case,
            // even if the value did not change.
            set
            {
                if (value < MIN_TIMEOUT)
                {
                    _timeout = MIN_TIMEOUT;
                }
                else
                {
                    _timeout = value;
                }
                OnPropertyChanged(() => Timeout);
            }
        }

        public int BlackBoxTimeLoop
        {
            get { return _blackBoxTimeLoop; }

            // A value below MIN_BLACK_BOX_TIME_LOOP is replaced with the minimum. For example, 300
            // becomes 600, while 900 is kept.
            set
            {
                if (value < MIN_BLACK_BOX_TIME_LOOP)
                {
                    _blackBoxTimeLoop = MIN_BLACK_BOX_TIME_LOOP;
                }
                else
                {
                    _blackBoxTimeLoop = value;
                }
                OnPropertyChanged(() => BlackBoxTimeLoop);
            }
        }


        /// <summary>
        /// This is an auto-property with no change notification. Replacing the object from code
        /// does not notify bindings, but edits to its X, Y and Z do notify.
        /// </summary>
        [LocalizedDisplayName(TH.P_CALIBRATION, typeof(TH))]
        [LocalizedDescription(TH.PD_CALIBRATION, typeof(TH))]
        public GpsCalibration Calibration { get; set; }

        /// <summary>
        /// This defaults to 20 in the constructor. It has no lower bound and raises no change
        /// notification.
        /// </summary>
        [LocalizedDisplayName(TH.P_POSITIONSMOOTHING, typeof(TH))]
        public int PositionSmoothing { get; set; }

        public bool IsChecksumEnabled
        {
            get
            {
                return _isChecksumEnabled;
            }
            set
            {
                _isChecksumEnabled = value;
                OnPropertyChanged(() => IsChecksumEnabled);
            }
        }

        public bool IsAntenaCalibrationEnabled
        {
            get
            {
                return _isAntenaCalibrationEnabled;
            }
            set
            {
                _isAntenaCalibrationEnabled = value;
                OnPropertyChanged(() => IsAntenaCalibrationEnabled);
            }
        }

        /// <summary>
        /// Browsable(false) hides this and NmeaFileName from property grids. They can still be set
        /// and read from code.
        /// </summary>
        [Browsable(false)]
        public string BlackBoxFileName { get; set; }

        [Browsable(false)]
        public string NmeaFileName { get; set; }
    }

    /// <summary>
    /// Each coordinate setter raises a notification for its own property only.
    /// </summary>
    public class GpsCalibration : NotifyPropertyChanged
    {
        private double _x;
        private double _y;
        private double _z;

        /// <summary>
        /// The defaults are a zero X and Y offset and a Z of 3.7.
        /// </summary>
        public GpsCalibration()
        {
            X = 0;
            Y = 0;
            Z = 3.7;
        }

        [LocalizedDisplayName(TH.P_CALIBRATION_X, typeof(TH))]
        [LocalizedDescription(TH.PD_CALIBRATION_X, typeof(TH))]
        public double X
        {
            get { return _x; }
            set
            {
                _x = value;
                OnPropertyChanged(() => X);
            }
        }

        [LocalizedDescription(TH.PD_CALIBRATION_Y, typeof(TH))]
        [LocalizedDisplayName(TH.P_CALIBRATION_Y, typeof(TH))]
        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
                OnPropertyChanged(() => Y);
            }
        }

        [LocalizedDisplayName(TH.P_CALIBRATION_Z, typeof(TH))]
        [LocalizedDescription(TH.PD_CALIBRATION_Z, typeof(TH))]
        public double Z
        {
            get { return _z; }
            set
            {
                _z = value;
                OnPropertyChanged(() => Z);
            }
        }
    }
}
