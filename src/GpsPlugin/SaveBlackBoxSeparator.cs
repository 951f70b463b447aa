/*
 * Adds a ribbon separator to the File menu at index Int32.MaxValue - 1, one below the SaveBlackBox
 * item's int.MaxValue.
 */
using System;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
	public class SaveBlackBoxSeparator : MenuControl
	{
		protected override System.Windows.FrameworkElement GetRegistrationControl()
		{
			return new Microsoft.Windows.Controls.Ribbon.RibbonSeparator();
		}

		protected override MenuControlRegistration GetRegistration()
		{
			return new MenuControlRegistration { Index = Int32.MaxValue - 1, MenuType = MenuControlType.FileMenuControl };
		}
	}
}
