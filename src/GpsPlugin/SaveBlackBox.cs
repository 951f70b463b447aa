/*
 * Registers the save-black-box item in the ribbon's File menu, with a packed image, the shared
 * save command and a localised header and tooltip.
 */
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
	public class SaveBlackBox : MenuControl
	{
		protected override System.Windows.FrameworkElement GetRegistrationControl()
		{
			var menu = new Microsoft.Windows.Controls.Ribbon.RibbonApplicationMenuItem
				{
					ImageSource= new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/GpsPlugin;component/Images/blackbox_32px.png", System.UriKind.RelativeOrAbsolute)),
					Command = Commands.GetSaveBlackBoxCommand()
				};

			// Header and tooltip bind to the Value of TranslationData objects rather than to fixed
			// strings.
			menu.SetBinding(System.Windows.Controls.HeaderedItemsControl.HeaderProperty, new System.Windows.Data.Binding("Value")
			{
				Source = new WELNEVEL.SystemEx.Localization.XamlMarkupExtension.TranslationData(TH.RB_SAVE_BLACKBOX, typeof(TH))
			});

			menu.SetBinding(System.Windows.Controls.Control.ToolTipProperty, new System.Windows.Data.Binding("Value")
			{
				Source = new WELNEVEL.SystemEx.Localization.XamlMarkupExtension.TranslationData(TH.RB_SAVE_BLACKBOX_TT, typeof(TH))
			});
			return menu;
		}

		protected override MenuControlRegistration GetRegistration()
		{
			// Index int.MaxValue is one above the separator's Int32.MaxValue - 1 in the same
			// FileMenuControl menu.
			return new MenuControlRegistration { Index = int.MaxValue, MenuType = MenuControlType.FileMenuControl };
		}
	}
}
