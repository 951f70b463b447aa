/*
 * Registers a small ribbon button in the bar menu at index 0. It runs the same save command as the
 * File menu item and shows a localised tooltip.
 */
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
	public class SaveBlackBoxQAT : MenuControl
	{
		protected override System.Windows.FrameworkElement GetRegistrationControl()
		{
			// Each call builds its own command instance through Commands.GetSaveBlackBoxCommand.
			var button = new Microsoft.Windows.Controls.Ribbon.RibbonButton() { SmallImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/GpsPlugin;component/Images/blackbox_16px.png", System.UriKind.RelativeOrAbsolute)), Command = Commands.GetSaveBlackBoxCommand() };

			button.SetBinding(System.Windows.Controls.Control.ToolTipProperty, new System.Windows.Data.Binding("Value")
			{
				Source = new WELNEVEL.SystemEx.Localization.XamlMarkupExtension.TranslationData(TH.RB_SAVE_BLACKBOX_TT, typeof(TH))
			});
			return button;
		}

		protected override MenuControlRegistration GetRegistration()
		{
			return new MenuControlRegistration { Index = 0, MenuType = MenuControlType.BarMenuControl };
		}
	}
}
