// The example host of the GPS plug-in: a stand-in for NAVIS's part, and no more. It makes the WPF application and a
// main window, configures NLog and the Redmine settings, composes the plug-in with MEF, gives it one GNSS device that
// replays sample.nmea, shows the plug-in's controls and the events it publishes, and starts and stops it as NAVIS does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NLog;
using NLog.Config;
using NLog.Targets;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS.Commons;
using WELNEVEL.NAVIS.Plugins.GpsPlugin;
using WELNEVEL.SystemEx;

namespace GpsPluginExample
{
    internal static class Program
    {
        private const string MAIN_WINDOW_CONTRACT = "cz.welnevel.navis.MainWindowContract";

        // The GPS plug-in's events that the example shows (full names as in GpsPlugin.PUBLISHED_MESSAGES).
        private static readonly string[] GPS_EVENTS =
        {
            "cz.welnevel.navis.plugins.gps:position",
            "cz.welnevel.navis.plugins.gps:status",
            "cz.welnevel.navis.plugins.gps:time",
            "cz.welnevel.navis.plugins.gps:nmea",
            "cz.welnevel.navis.plugins.gps:timeout",
        };

        [STAThread]
        private static void Main()
        {
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };

            // A log file, as NAVIS has: the black box window zips the files of the configured FileTargets.
            var logging = new LoggingConfiguration();
            logging.AddRuleForAllLevels(new FileTarget("file") { FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "GpsPlugin.Example.log") });
            LogManager.Configuration = logging;

            // NAVIS's general settings that the black box window reports with: a Redmine on this machine only.
            var general = APluginProperties<GeneralProperties>.Instance;
            general.RedmineUri = ConfigurationManager.AppSettings["RedmineUri"];
            general.RedmineProjectIdentifier = ConfigurationManager.AppSettings["RedmineProjectIdentifier"];
            general.RedmineBBReporter = ConfigurationManager.AppSettings["RedmineBBReporter"];
            general.RedminePasswd = ConfigurationManager.AppSettings["RedminePasswd"];

            // MEF: the plug-in and the host's parts (the event manager); the container is set before any part is made.
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(GpsPlugin).Assembly), new AssemblyCatalog(typeof(PluginEventManager).Assembly)));
            Singleton<MefManager>.Instance.Container = container;
            var window = new MainWindow();
            var batch = new CompositionBatch();
            batch.AddExportedValue<Window>(MAIN_WINDOW_CONTRACT, window);
            container.Compose(batch);

            window.AddPluginControls(container.GetExportedValues<MenuControl>(), container.GetExportedValues<IPluginWindow>());
            container.GetExportedValues<ISinglePlugin>(); // the single plug-ins: GpsPlugin and NmeaSourceManagerPlugin

            // One active GNSS device: sample.nmea, its 4 sentences a second.
            APluginProperties<GpsPluginProperties>.Instance.Configs.Add(new DevConfig
            {
                Name = "Sample",
                IsActive = true,
                IsGNSS = true,
                Configuration = new FileSourceConfig { InputFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.nmea"), Delay = 1000, Count = 4 },
            });

            var events = container.GetExportedValue<IPluginEventManager>();
            foreach (var name in GPS_EVENTS)
                events.RegisterEvent(window, name);
            events.RaiseEvent(null, new PluginEvent("cz.welnevel.navis:start"));

            window.Closed += (s, e) =>
            {
                events.ReleaseEventHandler(window);
                events.RaiseEvent(null, new PluginEvent("cz.welnevel.navis:stop"));
                container.Dispose(); // disposes the parts it made, GpsPlugin among them
            };
            app.Run(window);
        }
    }

    /// <summary>The main window: the plug-in's menu controls and windows, the options and the plug-in's events.</summary>
    internal class MainWindow : Window, IMainWindow, IEventHandler
    {
        private readonly LimitedQueue<string> _lines = new LimitedQueue<string>(200);
        private readonly TextBox _log = new TextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private OptionsWindow _options;

        public Window OptionsWindowsWindow { get { return _options; } }

        public IOptionsWindow OptionsWindow { get { return _options; } }

        public void AddPluginControls(IEnumerable<MenuControl> menus, IEnumerable<IPluginWindow> pluginWindows)
        {
            Title = "GPS plug-in example host";
            Width = 1000;
            Height = 700;
            var options = new Button { Content = "Options...", Margin = new Thickness(4) };
            // The grid shows the nested calibration (X, Y, Z) expanded, so that it can be edited.
            TypeDescriptor.AddAttributes(typeof(GpsCalibration), new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
            options.Click += (s, e) =>
            {
                _options = new OptionsWindow(APluginProperties<GpsPluginProperties>.Instance) { Owner = this };
                _options.ShowDialog();
            };
            var bar = new WrapPanel();
            foreach (var menu in menus)
                bar.Children.Add(menu.Control);
            bar.Children.Add(options);
            var tabs = new TabControl();
            tabs.Items.Add(new TabItem { Header = "Events", Content = _log });
            foreach (var pluginWindow in pluginWindows)
                tabs.Items.Add(new TabItem { Header = pluginWindow.Title, Content = pluginWindow });
            DockPanel.SetDock(bar, Dock.Top);
            Content = new DockPanel { Children = { bar, tabs } };
        }

        public void NotifyEvent(IPluginInfo sender, PluginEvent e)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff ") + e.Name + " " + string.Join(" ", e.Data.Select(d => d.Key + "=" + d.Value));
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _lines.Enqueue(line);
                _log.Text = string.Join(Environment.NewLine, _lines);
                _log.ScrollToEnd();
            }));
        }
    }

    /// <summary>The options window: the GPS plug-in's properties page, its settings in a property grid, and OK, which accepts them.</summary>
    internal class OptionsWindow : Window, IOptionsWindow
    {
        private readonly Button _ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };

        public OptionsWindow(GpsPluginProperties properties)
        {
            var page = properties.GetControl();
            var settings = new System.Windows.Forms.Integration.WindowsFormsHost { Width = 300, Child = new System.Windows.Forms.PropertyGrid { SelectedObject = properties } };
            Title = "Options";
            Width = 800;
            Height = 500;
            var panel = new DockPanel();
            DockPanel.SetDock(_ok, Dock.Bottom);
            DockPanel.SetDock(settings, Dock.Right);
            panel.Children.Add(_ok);
            panel.Children.Add(settings);
            panel.Children.Add(page);
            Content = panel;
            _ok.Click += (s, e) =>
            {
                properties.RaiseUpdated();
                Close();
            };
            Closed += (s, e) => panel.Children.Remove(page); // the page is one control: free it for the next options window
        }

        public bool IsOkCancelEnabled
        {
            get { return _ok.IsEnabled; }
            set { _ok.IsEnabled = value; }
        }
    }
}
