/*
 * Command that pauses the SourceHandler passed as its parameter. It is enabled only while that
 * source is running or paused, does nothing for other parameter types, and is re-evaluated on
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;
using GnssTool.NMEA;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin.NmeaSourceManger
{
	public class PauseCommand : ICommand
	{

		public void Execute(Object parameter)
		{
			var source = parameter as SourceHandler;
			if (source != null)
			{
				source.Pause();
			}

		}

		public Boolean CanExecute(Object parameter)
		{
			var source = parameter as SourceHandler;
			return source != null && (source.IsRunning || source.IsPaused);
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}
}
