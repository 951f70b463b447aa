using WELNEVEL.SystemEx.Localization;
namespace WELNEVEL.NAVIS.Plugins.GpsPlugin {
	/// <summary>
	/// Typ zdroje nmea
	/// </summary>
	public enum ConfigTypes {
		/// <summary>
		/// Neznamy
		/// </summary>
		None,
		/// <summary>
		/// Serial
		/// </summary>
		Serial,
		/// <summary>
		/// File
		/// </summary>
		File,
		/// <summary>
		/// Black box
		/// </summary>
		BlackBox
	}
}
