/*
 * Registers a large GPS button in the SailingTab/NavigationGroup ribbon path at index -1, with a
 * satellite image and a localised tooltip. No Command is set on it here.
 */
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{

	public class StartGpsCommandBtn : MenuControl
	{
		protected override MenuControlRegistration GetRegistration()
		{
			return new MenuControlRegistration { Path = "SailingTab/NavigationGroup", Index = -1, MenuType = MenuControlType.Button };
		}

		protected override System.Windows.FrameworkElement GetRegistrationControl()
		{
			var button = new Microsoft.Windows.Controls.Ribbon.RibbonButton()
			{
				LargeImageSource = new System.Windows.Media.Imaging.BitmapImage(
										new System.Uri("/GpsPlugin;component/Images/satellite.png",
										System.UriKind.RelativeOrAbsolute)),
				Label = "GPS",

			};

			button.SetBinding(System.Windows.Controls.Control.ToolTipProperty, new System.Windows.Data.Binding("Value")
			{
				Source = new WELNEVEL.SystemEx.Localization.XamlMarkupExtension.TranslationData(TH.C_GPS_RESTART, typeof(TH))
			});

			// The button passes itself as CommandParameter, so any command attached later receives
			// the button.
			button.CommandParameter = button;
			return button;
		}
	}
}
