/*
 * Holds two commands that act on a SourceHandler given as the command parameter. StopCommand is
 * enabled while the source is running or paused; StartCommand is enabled whenever the source is
 * not running. Both ignore other parameter types and re-evaluate on
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;
using GnssTool.NMEA;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin.NmeaSourceManger
{
	public class StopCommand : ICommand
	{

		public void Execute(Object parameter)
		{
			var source = parameter as SourceHandler;
			if (source != null)
			{
				source.Stop();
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

	public class StartCommand : ICommand
	{

		public void Execute(Object parameter)
		{
			var source = parameter as SourceHandler;
			if (source != null)
			{
				source.Start();
			}

		}

		public Boolean CanExecute(Object parameter)
		{
			var source = parameter as SourceHandler;
			return source != null && !source.IsRunning;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}
}
