namespace WELNEVEL.NAVIS.Plugins.GpsPlugin {
    /// <summary>
    ///   Texts of the plugin in Resources.resx beside it, read by TH through ResxTranslationProvider
    /// </summary>
    internal class Resources {
    }
}
