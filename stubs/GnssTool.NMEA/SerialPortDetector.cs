// Stand-in for GnssTool.NMEA (not served): serial port settings and the detector that finds ports speaking NMEA.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;

namespace GnssTool.NMEA
{
    public class SerialPortConfig
    {
        public SerialPortConfig()
        {
            BaudRate = 4800;
        }

        public string Port { get; set; }
        public int BaudRate { get; set; }

        public void Update(SerialPortConfig other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            Port = other.Port;
            BaudRate = other.BaudRate;
        }
    }

    public class SerialPortDetectorProgressEventArgs : EventArgs
    {
        public double Progress { get; set; } // 0..100
        public bool CancellationPending { get; set; }
    }

    // Tries each port at the usual NMEA baud rates and keeps the first rate at which NMEA is heard.
    public class SerialPortDetector
    {
        private static readonly int[] BaudRates = { 4800, 9600, 38400 };
        private const int ListenMs = 1500;
        private static readonly Regex NmeaStart = new Regex(@"[$!][A-Z0-9]{5},", RegexOptions.CultureInvariant);

        public event EventHandler<SerialPortDetectorProgressEventArgs> Progress;

        public static string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        public SerialPortConfig[] Detect()
        {
            var found = new List<SerialPortConfig>();
            string[] ports = GetPortNames();
            int total = ports.Length * BaudRates.Length;
            int done = 0;
            foreach (string port in ports)
            {
                for (int i = 0; i < BaudRates.Length; i++)
                {
                    bool opened;
                    bool heard = Listen(port, BaudRates[i], out opened);
                    if (heard)
                        found.Add(new SerialPortConfig { Port = port, BaudRate = BaudRates[i] });
                    bool nextPort = heard || !opened;
                    // Tries skipped on this port count as done.
                    done += nextPort ? BaudRates.Length - i : 1;
                    if (ReportCancelled(total == 0 ? 100.0 : 100.0 * done / total))
                        return found.ToArray();
                    if (nextPort)
                        break;
                }
            }
            return found.ToArray();
        }

        // True when the listener asked to stop.
        private bool ReportCancelled(double percent)
        {
            var handler = Progress;
            if (handler == null)
                return false;
            var args = new SerialPortDetectorProgressEventArgs { Progress = percent };
            handler(this, args);
            return args.CancellationPending;
        }

        private static bool Listen(string port, int baudRate, out bool opened)
        {
            opened = false;
            try
            {
                using (var serial = new SerialPort(port, baudRate, Parity.None, 8, StopBits.One))
                {
                    serial.ReadTimeout = 100;
                    serial.Open();
                    opened = true;
                    var text = new StringBuilder();
                    var buffer = new byte[1024];
                    var watch = Stopwatch.StartNew();
                    while (watch.ElapsedMilliseconds < ListenMs)
                    {
                        int read;
                        try
                        {
                            read = serial.Read(buffer, 0, buffer.Length);
                        }
                        catch (TimeoutException)
                        {
                            continue;
                        }
                        for (int i = 0; i < read; i++)
                            text.Append((char)buffer[i]);
                        if (NmeaStart.IsMatch(text.ToString()))
                            return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Busy, missing or failing port.
                Trace.WriteLine("SerialPortDetector: " + port + " @" + baudRate + ": " + ex.Message);
                return false;
            }
        }
    }
}
