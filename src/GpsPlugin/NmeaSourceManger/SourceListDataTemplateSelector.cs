/*
 * Chooses a list item's template. FileSourceHandlerNPC items get FileSourceTemplate, any other
 * non-null item gets SourceTemplate, and a null item gets null. Both templates are set as
 * properties, so a template left unset also yields null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GnssTool.NMEA;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin.NmeaSourceManger
{
	public class SourceListDataTemplateSelector : DataTemplateSelector
	{
		private DataTemplate _sourceTemplate;
		private DataTemplate _fileSourceTemplate;
		public DataTemplate SourceTemplate
		{
			get { return _sourceTemplate; }
			set { _sourceTemplate = value; }
		}

		public DataTemplate FileSourceTemplate
		{
			get { return _fileSourceTemplate; }
			set { _fileSourceTemplate = value; }
		}




		public override DataTemplate SelectTemplate(Object item, DependencyObject container)
		{
			if (item != null)
			{
				if (item is FileSourceHandlerNPC)
				{
					return FileSourceTemplate;
				}
				return SourceTemplate;
			}
			return null;
		}
	}
}
