using GnssTool.NMEA;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin {
	/// <summary>
	/// NMEA device: its source configuration and what it provides
	/// </summary>
	public class DevConfig {
		public string Name { get; set; }
		/// <summary>
		/// SerialSourceConfig, FileSourceConfig or BlackBoxSourceConfig
		/// </summary>
		public object Configuration { get; set; }
		public bool IsActive { get; set; }
		public bool IsGNSS { get; set; }
		public bool IsAIS { get; set; }
		public bool IsAutoPilot { get; set; }
	}

	/// <summary>
	/// Serial port source
	/// </summary>
	public class SerialSourceConfig : SerialPortConfig {
	}

	/// <summary>
	/// NMEA text file source
	/// </summary>
	public class FileSourceConfig {
		public string InputFile { get; set; }
		/// <summary>
		/// Period in ms
		/// </summary>
		public int Delay { get; set; } = 1000;
		/// <summary>
		/// Lines a period
		/// </summary>
		public int Count { get; set; } = 5;
	}

	/// <summary>
	/// Black box source
	/// </summary>
	public class BlackBoxSourceConfig {
	}
}
