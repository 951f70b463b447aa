using System;
using System.Text;


namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    /// <summary>
    /// Black box reecord class contains only information about data that has come to the system (time, direction, source, data).
    /// </summary>
    class BlackBoxRecord
    {
        // datetime format
        protected const string DATE_TIME_FORMAT = "o";

        // Class fields delimiter
        protected const char FIELDS_DELIMITER = ',';

        public DateTime Time { get; private set; }
        public string Source { get; private set; }
        public byte[] Data { get; private set; }
        public bool IsOutput { get; private set; }

        // Constructors
        public BlackBoxRecord(string source, byte[] data)
            : this(System.DateTime.Now, source, false, data)
        { }

        public BlackBoxRecord(DateTime time, string source, bool isOutput, byte[] data)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            else if (data == null)
                throw new ArgumentNullException("data");
            
            Time = time;
            Source = source;
            IsOutput = isOutput;
            Data = data;
        }
        
        // Parse line into a black box record
        public static BlackBoxRecord Parse(string record)
        {
            // Expects the exact layout ToString writes: time, source, output flag, Base64 data.
            // The source must not contain a comma, or the fields shift and parsing fails.
            string[] args = record.Split(FIELDS_DELIMITER);
            return new BlackBoxRecord(System.DateTime.ParseExact(args[0], DATE_TIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture),
                args[1], Convert.ToBoolean(args[2]), Convert.FromBase64String(args[3]));
        }

        // Parse line into a black box record
        public static BlackBoxRecord Parse(byte[] record)
        {
            return Parse(Encoding.UTF8.GetString(record));
        }

        public override string ToString()
        {
            // The "o" round-trip format with invariant culture gives text that ParseExact reads
            // back to the same time. Base64 keeps the data free of commas and line breaks, so each
            // record stays one line.
            return string.Format("{0},{1},{2},{3}\n", this.Time.ToString(DATE_TIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture), Source, IsOutput, Convert.ToBase64String(Data));
        }
    }
}
