// Stand-in for Microsoft.Windows.Controls.Ribbon (RibbonControlsLibrary, not served): .NET's own Ribbon controls under the old names.
namespace Microsoft.Windows.Controls.Ribbon
{
    public class RibbonButton : System.Windows.Controls.Ribbon.RibbonButton
    {
    }

    public class RibbonApplicationMenuItem : System.Windows.Controls.Ribbon.RibbonApplicationMenuItem
    {
    }

    public class RibbonSeparator : System.Windows.Controls.Ribbon.RibbonSeparator
    {
    }
}
