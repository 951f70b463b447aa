/*
 * Plugin wrapper whose main job is done after MEF has filled its imports: it hands the GpsPlugin's
 * caster to the imported NmeaSourceManagerWindow. It also supplies a localised title; Dispose and
 * NotifyEvent do nothing.
 */
using System;
using System.ComponentModel.Composition;
using NLog;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin.NmeaSourceManger
{
	internal class NmeaSourceManagerPlugin : SinglePlugin
	{

		private static readonly Logger logger = LogManager.GetCurrentClassLogger( );
		private NmeaSourceManagerWindow window;


		[Import]
		private GpsPlugin _gpsPlugin;

		[Import]
		private NmeaSourceManagerWindow _window;

		protected override void Dispose( Boolean disposing )
		{
			
		}

		public override void NotifyEvent(IPluginInfo sender, PluginEvent e)
		{
			
		}

		public override void OnImportsSatisfied()
		{
			try
			{

				_window.SetCaster(_gpsPlugin.Caster);
			}
			catch (Exception ex)
			{

				logger.ErrorException(null, ex);
				// The error is logged and then rethrown, so a failed hookup still reaches the
				// caller of OnImportsSatisfied.
				throw;
			}
		}

		/// <summary>
		/// Overwrite this value to adjust plugin title(its name).
		/// </summary>
		public override string Title
		{
			get { return ATranslator<TH>.Localise(TH.NMEA_SOURCE_MANAGER_WIN_TITLE); }
		}
	}
}
