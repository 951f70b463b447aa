/*
 * Provides the WPF editor for the GPS plugin's list of device configurations
 * (`Properties.Configs`), and sets itself as its own `DataContext` so the XAML binds to its
 * properties and commands. Commands and grid checkbox handlers add, remove and flag devices, and
 * set default baud rates. Port detection runs on a `BackgroundWorker`. `detectBtn_Click` starts
 * it, and `DoDetectPorts` asks for confirmation, stops the plugin and runs `SerialPortDetector`.
 * `detector_Progress` relays progress and cancellation, `UpdateSerialPortConfingurations` merges
 * the results into `Configs` on the UI thread, and the plugin is restarted at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GnssTool.NMEA.Sources;
using NLog;

using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.WPF;

using TH = WELNEVEL.NAVIS.Plugins.GpsPlugin.TH;
using GnssTool.NMEA;

using WELNEVEL.SystemEx.Localization;
using System.Windows.Markup;


namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    public partial class GpsPluginProperiesUI : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Default baud rates set by the checkbox handlers: 38400 when a device is marked AIS, 4800
        /// when it is marked GNSS or unmarked as AIS.
        /// </summary>
        private const int AIS_DEFAULT_BAUD_RATE = 38400;
        private const int GPS_DEFAULT_BAUD_RATE = 4800;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Settings found by the last detection; empty until a detection finishes.
        /// `ComboBox_SelectionChanged` looks up port settings here.
        /// </summary>
        SerialPortConfig[] _detectedPorts = new SerialPortConfig[] { };
        /// <summary>
        /// Port names read when the control is built. `UpdatePorts` replaces them, and `Ports`
        /// exposes them.
        /// </summary>
        string[] _allPorts = SerialPortDetector.GetPortNames();

        /// <summary>
        /// Replaced with a new worker on each detect click; `detector_Progress` and
        /// `CancelDetection` read the current one.
        /// </summary>
        BackgroundWorker _worker;

        ICommand _addDeviceCommand;
        ICommand _removeDeviceCommand;
        ICommand _removeAllDeviceCommand;
        bool _isDetecting = false;
        GpsPluginProperties _properties;
        DevConfig _selectedDevice;
        /// <summary>
        /// Progress shown by the busy indicator during detection, default 0.0. It is reset to 0 on
        /// each detect click and then fed from `detector_Progress`.
        /// </summary>
        public static readonly DependencyProperty BusyProgressValueProperty =
            DependencyProperty.Register("BusyProgressValue", typeof(double), typeof(GpsPluginProperiesUI),
            new FrameworkPropertyMetadata((0.0)));
  


        ICommand _cancelBusyIndicatorCmd;

        public GpsPluginProperiesUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With a null `properties`, `Properties` stays null and `Updated` is not subscribed; the
        /// `DataContext` is set either way.
        /// </summary>
        public GpsPluginProperiesUI(GpsPluginProperties properties)
            : this()
        {
            if (properties != null)
            {
                Properties = properties;
                properties.Updated += new EventHandler(properties_Updated);
            }
            this.DataContext = this;
        }        

        /// <summary>
        /// Commits any cell still being edited, so the grid's pending value reaches the bound
        /// config when the properties announce an update.
        /// </summary>
        private void properties_Updated(object sender, EventArgs e)
        {
            dataGrid.CommitEdit();
        }

        public double BusyProgressValue
        {
            get { return (double)GetValue(BusyProgressValueProperty); }
            set { SetValue(BusyProgressValueProperty, value); }
        }

        /// <summary>
        /// Reads and writes the busy indicator control directly, with no change notification of its
        /// own.
        /// </summary>
        public bool IsBusy
        {
            get { return _busyIndicator.IsBusy; }
            set { _busyIndicator.IsBusy = value; }
        }
       
        public DevConfig SelectedDevice
        {
            get { return this._selectedDevice; }
            set { this._selectedDevice = value; this.Raise(() => this.SelectedDevice); }
        }

        public bool IsDetecting
        {
            get { return _isDetecting; }
            set { _isDetecting = value; this.Raise(() => this.IsDetecting); }
        }

        public GpsPluginProperties Properties
        {
            get { return _properties; }
            set { _properties = value; this.Raise(() => this.Properties); }
        }

        public string[] Ports
        {
            get { return _allPorts; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This and the other command getters create their command on first access and return the
        /// same instance afterwards.
        /// </summary>
        public ICommand CancelBusyIndicatorCmd
        {
            get
            {
                if (_cancelBusyIndicatorCmd == null)
                    _cancelBusyIndicatorCmd = new RelayCommand(param => this.CancelDetection());
                return _cancelBusyIndicatorCmd;
            }
        }

        public ICommand AddDeviceCommand
        {
            get
            {
                if (_addDeviceCommand == null)
                    _addDeviceCommand = new RelayCommand(param => this.AddDevice());
                return _addDeviceCommand;
            }
        }

        public ICommand RemoveDeviceCommand
        {
            get
            {
                // Can execute only with a non-null parameter, so removal is disabled while nothing
                // is selected.
                if (_removeDeviceCommand == null)
                    _removeDeviceCommand = new RelayCommand(
                        param => this.RemoveDevice((DevConfig)param),
                        param => param != null
                        );
                return _removeDeviceCommand;
            }
        }

        public ICommand RemoveAllDeviceCommand
        {
            get
            {
                // Can execute only when the properties and their list exist and hold at least one
                // entry.
                if (_removeAllDeviceCommand == null)
                    _removeAllDeviceCommand = new RelayCommand(
                        param => this.RemoveAllDevices(),
                        param => _properties != null && _properties.Configs != null && _properties.Configs.Count > 0
                        );
                return _removeAllDeviceCommand;
            }
        }

        /// <summary>
        /// Acts only when the configuration is a `SerialPortConfig`; any other configuration is
        /// left unchanged. `SetGPSBaudRate` follows the same rule.
        /// </summary>
        private void SetAISBaudRate(DevConfig devConfig)
        {
            SerialPortConfig config = devConfig.Configuration as SerialPortConfig;
            if (config == null)
                return;

            config.BaudRate = AIS_DEFAULT_BAUD_RATE;
        }

        private void SetGPSBaudRate(DevConfig devConfig)
        {
            SerialPortConfig config = devConfig.Configuration as SerialPortConfig;
            if (config == null)
                return;

            config.BaudRate = GPS_DEFAULT_BAUD_RATE;
        }

        private void RemoveAllDevices()
        {
            _properties.Configs.Clear();
        }

        private void RemoveDevice(DevConfig cfg)
        {
            // Throws for null even though the command's can-execute check already filters null
            // parameters.
            if (cfg == null)
                throw new ArgumentNullException("cfg");

            _properties.Configs.Remove(cfg);
        }

        /// <summary>
        /// Refreshes the port list, then picks the first port no serial config uses yet. Example:
        /// ports A, B and C with A and C configured gives B. With no ports, or all of them taken,
        /// nothing is added.
        /// </summary>
        private void AddDevice()
        {
            string portName = string.Empty;
            this.UpdatePorts();
            if (_allPorts != null && _allPorts.Length > 0)
            {
                if (_properties.Configs == null || _properties.Configs.Count == 0)
                    portName = _allPorts[0];
                else
                {
                    // Lazy query, so it is evaluated again on each `Contains` call; only
                    // `SerialSourceConfig` entries count as using a port.
                    var ports = from c in _properties.Configs where c.Configuration is SerialSourceConfig select (c.Configuration as SerialSourceConfig).Port;
                    foreach (var port in _allPorts)
                    {
                        if (!ports.Contains(port))
                        {
                            portName = port;
                            break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(portName))
                return;

            // The new device is named after its port and becomes the selection.
            DevConfig devConfig = new DevConfig()
            {
                Name = portName,
                Configuration = new SerialSourceConfig()
                {
                    Port = portName
                }
            };

            _properties.Configs.Add(devConfig);
            SelectedDevice = devConfig;
        }

        private void UpdatePorts()
        {
            _allPorts = SerialPortDetector.GetPortNames();
            this.Raise(() => this.Ports);
        }

        /// <summary>
        /// Runs on the worker thread, and every UI access goes through `Dispatcher.Invoke`. The
        /// plugin is stopped only after the user agrees, and the finally block restarts it even
        /// when detection throws.
        /// </summary>
        private void DoDetectPorts()
        {
            bool ok = false;

            // `Invoke` blocks until the user answers, so `ok` is set before it is tested.
            this.Dispatcher.Invoke(new Action(() =>
            {
                ok = System.Windows.MessageBox.Show(GpsPlugin.MainWindow.OptionsWindowsWindow, ATranslator<TH>.Localise(TH.M_DISCONNECT), ATranslator<TH>.Localise(TH.M_WARNING), MessageBoxButton.YesNo) == MessageBoxResult.Yes;
            }));

            if (!ok)
                return;

            GpsPlugin plugin = Singleton<WELNEVEL.Framework.Rawe.Core.MefManager>.Instance.Container.GetExportedValue<GpsPlugin>();
            // If the container returns no plugin, detection runs without stopping or restarting
            // one.
            if (plugin != null)
                plugin.Stop();

            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    IsDetecting = true;
                }));
                // Cleared first, so that results from an earlier run are not left in place if
                // `Detect` throws.
                _detectedPorts = new SerialPortConfig[] { };
                SerialPortDetector detector = new SerialPortDetector();
                detector.Progress += new EventHandler<SerialPortDetectorProgressEventArgs>(detector_Progress);
                _detectedPorts = detector.Detect();
                this.UpdateSerialPortConfingurations(_detectedPorts);
            }
            finally
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    IsDetecting = false;
                }));
                if (plugin != null)
                    plugin.Start();
            }
        }

        /// <summary>
        /// Rebuilds the serial entries in the order of the current system port names. An existing
        /// `DevConfig` is kept for a port that still exists, a new one is made for a new port, and
        /// entries for vanished ports are dropped. Non-serial entries stay as they are.
        /// `BeginInvoke` queues the work, so the worker thread does not wait for it.
        /// </summary>
        private void UpdateSerialPortConfingurations(IEnumerable<SerialPortConfig> detectedPorts)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                string[] portNames = SerialPortDetector.GetPortNames();
                // Snapshot taken before removal, so existing entries can be reused with their
                // settings.
                var existingSerialPortConfigs = _properties.Configs.Where(c => c.Configuration is SerialSourceConfig).ToArray();
                // `ToArray` materialises the matches so that removing them does not alter the
                // collection being enumerated.
                _properties.Configs.Where(c => c.Configuration is SerialSourceConfig).ToArray().ForEach(dc => _properties.Configs.Remove(dc));
                portNames.Select(pn =>
               {
                   // The cast holds because the snapshot contains only `SerialSourceConfig`
                   // entries.
                   DevConfig espc = existingSerialPortConfigs.FirstOrDefault(espc1 => (((SerialSourceConfig)espc1.Configuration).Port == pn));
                   if (espc == null)
                       espc = new DevConfig()
                       {
                           Name = pn,
                           Configuration = new SerialSourceConfig()
                           {
                               Port = pn
                           }
                       };
                   return espc;
               }).ForEach(item => _properties.Configs.Add(item));

                if (detectedPorts != null)
                {
                    // A config takes the detected settings for its port name and is marked active;
                    // ports the detector did not report keep their earlier settings and flags.
                    _properties.Configs.Where(c => c.Configuration is SerialSourceConfig).ForEach(c =>
                    {
                        SerialPortConfig dc = detectedPorts.FirstOrDefault(dc1 => dc1.Port == ((SerialSourceConfig)c.Configuration).Port);
                        if (dc != null)
                        {
                            ((SerialSourceConfig)c.Configuration).Update(dc);
                            c.IsActive = true;
                        }
                    });
                }

                // Refreshes `Ports` so the port choices match the names used in the merge.
                this.UpdatePorts();
            }));

        }

        /// <summary>
        /// Raised on the worker thread. The synchronous `Invoke` updates the progress and copies
        /// the worker's cancellation flag into the event args before the detector goes on, which is
        /// how a cancel request reaches the detector.
        /// </summary>
        private void detector_Progress(object sender, SerialPortDetectorProgressEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                BusyProgressValue = e.Progress;
                e.CancellationPending = _worker.CancellationPending;
            }));
        }

        private void gpsPropWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the busy indicator, resets the progress and disables OK/Cancel until
        /// `RunWorkerCompleted`. That handler logs any exception thrown by `DoDetectPorts` and
        /// restores both.
        /// </summary>
        private void detectBtn_Click(object sender, RoutedEventArgs e)
        {
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += (o, ea) =>
            {
                this.DoDetectPorts();
            };
            _worker.RunWorkerCompleted += (o, ea) =>
            {
                if (ea.Error != null)
                    logger.ErrorException(ea.Error.Message, ea.Error);
                this.IsBusy = false;
                GpsPlugin.MainWindow.OptionsWindow.IsOkCancelEnabled = true;
            };

            IsBusy = true;
            BusyProgressValue = 0;
            GpsPlugin.MainWindow.OptionsWindow.IsOkCancelEnabled = false;
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// `CancelAsync` only sets `CancellationPending`; detection stops when `detector_Progress`
        /// next passes that flag to the detector.
        /// </summary>
        private void CancelDetection()
        {
            if (System.Windows.MessageBox.Show(GpsPlugin.MainWindow.OptionsWindowsWindow, ATranslator<TH>.Localise(TH.Q_CANCEL_DETECTION) + "?", ATranslator<TH>.Localise(TH.M_WARNING), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                _worker.CancelAsync();
        }

        /// <summary>
        /// When a serial row's port changes, the settings detected for that port, if any, are
        /// copied into the row's config; without a match the config is left unchanged.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo != null && combo.DataContext is SerialSourceConfig)
            {
                SerialPortConfig c = _detectedPorts.FirstOrDefault(c1 => c1.Port.Equals(combo.SelectedValue));
                if (c != null)
                    ((SerialSourceConfig)combo.DataContext).Update(c);
            }
        }

        private void dataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
        }

        private void dataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
        }

        /// <summary>
        /// Marshals the write through the dispatcher, so it can be called from the worker thread.
        /// </summary>
        private void SetBusyProgressValue(double value)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.SetValue(BusyProgressValueProperty, value);
            }));
        }

        /// <summary>
        /// Checking marks the device as GNSS and applies the GPS baud rate; unchecking only clears
        /// the flag.
        /// </summary>
        private void isGpsCheckBox_Click(object sender, RoutedEventArgs e)
        {

            CheckBox checkBox = sender as CheckBox;
            DevConfig devConfig = checkBox.DataContext as DevConfig;

            devConfig.IsGNSS = checkBox.IsChecked.Value;

            if (checkBox.IsChecked.Value)
            {
                this.SetGPSBaudRate(devConfig);
            }
        }

        /// <summary>
        /// Copies the check state into the device's active flag.
        /// </summary>
        private void isActiveCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            DevConfig devConfig = checkBox.DataContext as DevConfig;
            devConfig.IsActive = checkBox.IsChecked.Value;
        }

        /// <summary>
        /// Checking applies the AIS baud rate (38400); unchecking falls back to the GPS rate
        /// (4800).
        /// </summary>
        private void isAISCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            DevConfig devConfig = checkBox.DataContext as DevConfig;

            devConfig.IsAIS = checkBox.IsChecked.Value;
            if (checkBox.IsChecked.Value)
            {
                this.SetAISBaudRate(devConfig);
            }
            else
            {
                this.SetGPSBaudRate(devConfig);
            }
        }
    }
}
