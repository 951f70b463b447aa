/*
 * Builds the command that saves the GPS plugin's black box. It looks up the GpsPlugin export
 * through the MEF manager singleton, takes a backup of its black box and shows that backup in a
 * modal save dialog centred on the main window.
 */
using System;
using System.Windows.Input;
using GnssTool.NMEA;
using NLog;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS.Plugins.GpsPlugin.NmeaSourceManger;
using WELNEVEL.NAVIS;
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
	public static class Commands
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger( );

		public static ICommand GetSaveBlackBoxCommand()
		{
			return new DelegateCommand( ()=>
				{
					try
					{
						var bb = Singleton<MefManager>.Instance.GetExportedValue<GpsPlugin>().BlackBox;

						var window = new BlackBoxSaveWindow(bb.Backup());

						
						// The finally block closes the window even if setting the owner or
						// ShowDialog throws.
						try
						{
							window.Owner = System.Windows.Application.Current.MainWindow;
							window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
							window.ShowInTaskbar = false;
							window.ShowDialog();
						}
						finally
						{
							window.Close();
						}

					}
					catch (Exception ex)
					{

						// Any failure, including the plugin lookup or Backup, is logged and shown
						// with its stack trace instead of leaving the command.
						logger.ErrorException(ex.Message, ex);
						System.Windows.MessageBox.Show(ex.Message + "\n\nStack trace:\n" + ex.StackTrace, "Exception");
					}
				});
		}
	}

}
