/*
 * Dockable user control that feeds NMEA data into the GPS plugin's caster from a text file and
 * from a black-box replay. SetCaster must run before any button or checkbox handler, because it
 * creates the file and replay sources that the handlers reach through the private
 * PropertyContainer. That container is also the DataContext for bindings. When the imported
 * GpsPluginProperties raise Updated, the current properties are pushed into both sources. Start,
 * Stop and Pause act on the checked sources and then on every source registered with the caster.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GnssTool.NMEA;
using NLog;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.SystemEx;
using Control = System.Windows.Controls.UserControl;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin.NmeaSourceManger
{
	[global::System.ComponentModel.Composition.Export]
	public partial class NmeaSourceManagerWindow : Control, IPluginWindow, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.Composition.IPartImportsSatisfiedNotification
	{

		private static readonly Logger logger = LogManager.GetCurrentClassLogger( );
		[global::System.ComponentModel.Composition.Import]
		private GpsPluginProperties _properties;

		#region PropertyContainer

		/// <summary>
		/// Binding holder for the caster and the two sources. Each setter raises change
		/// notification, so bindings pick up the new objects when SetCaster replaces them.
		/// </summary>
		private class PropertyContainer : WELNEVEL.SystemEx.NotifyPropertyChanged
		{
			private NmeaCasterNPC _caster = null;

			/// <summary>
			/// Gets or sets the caster.
			/// </summary>
			/// <value>
			/// The caster.
			/// </value>
			public NmeaCasterNPC Caster
			{
				get
				{
					return _caster;
				}
				set
				{
					_caster = value;
					OnPropertyChanged(() => Caster);
				}
			}

			private BlackBoxSourceHandlerNPC _bbSource = null;

			/// <summary>
			/// Gets or sets the BB source.
			/// </summary>
			/// <value>
			/// The BB source.
			/// </value>
			public BlackBoxSourceHandlerNPC BBSource
			{
				get
				{
					return _bbSource;
				}
				set
				{
					_bbSource = value;
					OnPropertyChanged(() => BBSource);
				}
			}

			private FileSourceHandlerNPC _fileSource = null;

			/// <summary>
			/// Gets or sets the NMEA file source.
			/// </summary>
			/// <value>
			/// The NMEA file source.
			/// </value>
			public FileSourceHandlerNPC NmeaFileSource
			{
				get
				{
					return _fileSource;
				}
				set
				{
					_fileSource = value;
					OnPropertyChanged(() => NmeaFileSource);
				}
			}
	
		}

		#endregion

		/// <summary>
		/// Registered with Inherits, so descendant elements can read the title through property
		/// value inheritance; Icon below is registered the same way.
		/// </summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(NmeaSourceManagerWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));


		public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(BitmapSource), typeof(NmeaSourceManagerWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		private PropertyContainer _container;

		public NmeaSourceManagerWindow()
		{
			InitializeComponent();
			Title = "NMEA Source Manager";
			_container = new PropertyContainer();
			// Bindings in the control's content resolve against the container's Caster, BBSource
			// and NmeaFileSource, not against this control's own properties.
			this.DataContext = _container;
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get { return "NMEA sources - COM ports, text files..."; }
		}

		/// <summary>
		/// Gets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title
		{
			get
			{
				return (string)GetValue(TitleProperty);
			}
			private set
			{
				SetValue(TitleProperty, value);
				PropertyChanged.Raise(() => Title);
			}
		}

		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <value>The icon.</value>
		public BitmapSource Icon
		{
			get
			{
				return (BitmapSource)GetValue(IconProperty);
			}
			private set
			{
				SetValue(IconProperty, value);
				PropertyChanged.Raise(() => Icon);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets a value indicating whether this instance can user close.
		/// </summary>
		/// <value><c>true</c> if this instance can user close; otherwise, <c>false</c>.</value>
		public bool CanUserClose
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance can float.
		/// </summary>
		/// <value><c>true</c> if this instance can float; otherwise, <c>false</c>.</value>
		public bool CanFloat
		{
			get { return true; }
		}

		private bool isWindowVisible;
		/// <summary>
		/// Set from outside the control; the setter only stores the value and raises
		/// PropertyChanged.
		/// </summary>
		public bool IsWindowVisible
		{
			get
			{
				return isWindowVisible;
			}
			set
			{
				isWindowVisible = value;
				PropertyChanged.Raise(() => IsWindowVisible);
			}
		}

		public void OnImportsSatisfied()
		{
			try
			{

				// The handler copies the updated settings into whichever sources exist when
				// Updated fires.
				_properties.Updated += _properties_Updated;
			}
			catch (Exception ex)
			{

				logger.ErrorException(null, ex);
				throw;
			}
		}

		private void _properties_Updated(object sender, EventArgs e)
		{
			try
			{

				// These null checks cover an Updated event that arrives before SetCaster has
				// created the sources.
				if (_container.BBSource != null)
				{
					_container.BBSource.Properties = _properties;
				}

				if (_container.NmeaFileSource != null)
				{
					_container.NmeaFileSource.Properties = _properties;
				}
			}
			catch (Exception ex)
			{

				logger.ErrorException(null, ex);
				throw;
			}
		}

		internal void SetCaster(NmeaCasterNPC caster)
		{
			try
			{
				_container.Caster = caster;
				// Both sources are replaced with fresh instances on every call, so earlier sources
				// and their state are not carried over. The file source starts with Count 5 and
				// Period 1000, and the replay source receives the caster in its constructor.
				_container.NmeaFileSource = new FileSourceHandlerNPC() { Count = 5, Period = 1000, Properties = _properties };
				_container.BBSource = new BlackBoxSourceHandlerNPC(caster) { Properties = _properties };
			}
			catch (Exception ex)
			{

				logger.ErrorException(null, ex);
				throw;
			}
		}

		private void StartButton_Click(object sender, RoutedEventArgs e)
		{
			// wasStarted records whether either checkbox was checked; only in that case are all of
			// the caster's sources started as well.
			var wasStarted = false;
			if (nmeaFileCheckBox.IsChecked.HasValue && nmeaFileCheckBox.IsChecked.Value)
			{
				// The file source is added to the caster before it starts, so it is among the
				// Sources that the loop below walks.
				_container.Caster.AddSource(_container.NmeaFileSource);
				if (_container.NmeaFileSource != null) _container.NmeaFileSource.Start();
				wasStarted = true;
			}


			if (replayCheckBox.IsChecked.HasValue && replayCheckBox.IsChecked.Value)
			{
				_container.BBSource.Start();
				wasStarted = true;
			}

			if (wasStarted)
			{
				// PLINQ runs Start on every registered source in parallel, so the order is not
				// fixed and Start may run on a worker thread rather than the UI thread.
				_container.Caster.Sources.AsParallel().ForAll(source =>
				{
					source.Start();
				});
			}


		}

		private void StopButton_Click(object sender, RoutedEventArgs e)
		{
			var wasStarted = false;
			if (nmeaFileCheckBox.IsChecked.HasValue && nmeaFileCheckBox.IsChecked.Value)
			{
				// The file source is stopped before it is removed from the caster, the reverse of
				// the start order.
				if (_container.NmeaFileSource != null) _container.NmeaFileSource.Stop();
				_container.Caster.RemoveSource(_container.NmeaFileSource);
				wasStarted = true;
			}


			if (replayCheckBox.IsChecked.HasValue && replayCheckBox.IsChecked.Value)
			{
				_container.BBSource.Stop();
				wasStarted = true;
			}

			if (wasStarted)
			{
				// As in Start, every remaining source is stopped in parallel, in no fixed order.
				_container.Caster.Sources.AsParallel().ForAll(source =>
				{
					source.Stop();
				});
			}
		}

		private void PauseButton_Click(object sender, RoutedEventArgs e)
		{
			if (replayCheckBox.IsChecked.HasValue && replayCheckBox.IsChecked.Value)
			{
				_container.BBSource.Pause();
			}

			// Unlike Start and Stop, Pause reaches every caster source even when neither box is
			// checked.
			_container.Caster.Sources.AsParallel().ForAll(source =>
				{
					source.Pause();
				});
		}


		/// <summary>
		/// Checking the box adds the file source to the caster, enables it and starts it at once;
		/// unchecking reverses this. IsChecked is nullable, so HasValue is tested before Value.
		/// </summary>
		private void nmeaCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox)
			{
				var chb = (CheckBox)sender;
				if (chb.IsChecked.HasValue && chb.IsChecked.Value)
				{
					_container.Caster.AddSource(_container.NmeaFileSource);
					_container.NmeaFileSource.IsEnabled = true;
					_container.NmeaFileSource.Start();
				}
			}
		}



		private void nmeaCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox)
			{
				var chb = (CheckBox)sender;
				if (chb.IsChecked.HasValue && !chb.IsChecked.Value)
				{
					_container.NmeaFileSource.Stop();
					_container.Caster.RemoveSource(_container.NmeaFileSource);
				}
			}
		}

		/// <summary>
		/// The replay source is enabled and started but not added to the caster here; it already
		/// holds the caster from its constructor.
		/// </summary>
		private void replayCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox)
			{
				var chb = (CheckBox)sender;
				if (chb.IsChecked.HasValue && chb.IsChecked.Value)
				{
					_container.BBSource.IsEnabled = true;
					_container.BBSource.Start();
				}
			}
		}

		private void replayCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox)
			{
				var chb = (CheckBox)sender;
				if (chb.IsChecked.HasValue && !chb.IsChecked.Value)
				{
					_container.BBSource.Stop();
				}
			}
		}

		/// <summary>
		/// The picker opens in the current file's folder only when that file exists. The chosen
		/// path replaces FileName only on OK, so cancelling keeps the old path.
		/// </summary>
		private void ReplayBtnFileBrowse_Click(object sender, RoutedEventArgs e)
		{
			var path = _container.BBSource.FileName;
			using (var dialog = new System.Windows.Forms.OpenFileDialog())
			{
				if (System.IO.File.Exists(path))
				{
					dialog.InitialDirectory = System.IO.Path.GetDirectoryName(path);
					dialog.FileName = System.IO.Path.GetFileName(path);
				}

				dialog.CheckPathExists = true;
				dialog.Multiselect = false;
				dialog.RestoreDirectory = true;
				dialog.Filter = "Black box file (*.*)|*.*";

				var result = dialog.ShowDialog();
				if (result == System.Windows.Forms.DialogResult.OK)
				{
					_container.BBSource.FileName = dialog.FileName;

				}
			}
		}

		/// <summary>
		/// Works like the replay browse, but with NMEA text filters and All files as the last
		/// option.
		/// </summary>
		private void NmeaBtnFileBrowse_Click(object sender, RoutedEventArgs e)
		{
			var path = _container.NmeaFileSource.FileName;
			using (var dialog = new System.Windows.Forms.OpenFileDialog())
			{
				if (System.IO.File.Exists(path))
				{
					dialog.InitialDirectory = System.IO.Path.GetDirectoryName(path);
					dialog.FileName = System.IO.Path.GetFileName(path);
				}

				dialog.CheckPathExists = true;
				dialog.Multiselect = false;
				dialog.RestoreDirectory = true;
				dialog.Filter = "NMEA text file (*.nmea)|*.nmea|NMEA text file (*.txt)|*.txt|All files (*.*)|*.*";

				var result = dialog.ShowDialog();
				if (result == System.Windows.Forms.DialogResult.OK)
				{
					_container.NmeaFileSource.FileName = dialog.FileName;

				}
			}
		}


	}
}
