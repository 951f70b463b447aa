// Stand-in for GnssTool.NMEA (not served): the file replay, serial port and virtual NMEA sources.
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace GnssTool.NMEA.Sources
{
    // Replays an NMEA text file: every Period ms the next Count non-empty lines go out as one chunk; loops at the end.
    public class FileSourceHandler : SourceHandler
    {
        // Constructors write these fields, never the virtual properties (subclasses override the setters).
        private string _fileName;
        private int _period = 1000;
        private int _count = 1;
        private double _progress;

        private readonly object _playLock = new object();
        private Timer _timer;
        private string[] _lines;
        private int _index;

        public FileSourceHandler()
        {
        }

        public FileSourceHandler(string fileName, int period, int count)
        {
            _fileName = fileName;
            _period = period;
            _count = count;
        }

        public FileSourceHandler(string id, string fileName, int period, int count)
            : base(id)
        {
            _fileName = fileName;
            _period = period;
            _count = count;
        }

        public virtual string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public virtual int Period
        {
            get { return _period; }
            set { _period = value; }
        }

        public virtual int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public virtual double Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }

        protected override bool StartImpl()
        {
            string[] lines = File.ReadAllLines(FileName).Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();
            int period = Math.Max(1, Period);
            lock (_playLock)
            {
                DisposeTimer();
                _lines = lines;
                _index = 0;
                _timer = new Timer(Tick, null, period, period);
            }
            Progress = 0.0;
            return true;
        }

        protected override void StopImpl()
        {
            lock (_playLock)
            {
                DisposeTimer();
                _lines = null;
            }
        }

        protected override void WriteImpl(byte[] data)
        {
            throw new NotSupportedException("A file source cannot be written to.");
        }

        private void DisposeTimer()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void Tick(object state)
        {
            // Skip the tick if the previous one is still delivering or Stop holds the lock.
            if (!Monitor.TryEnter(_playLock))
                return;
            try
            {
                string[] lines = _lines;
                if (lines == null || lines.Length == 0 || Status == SourceHandlerStatus.Paused)
                    return;
                int take = Math.Min(Math.Max(1, Count), lines.Length - _index);
                string chunk = string.Join("\r\n", lines, _index, take) + "\r\n";
                _index += take;
                double progress = (double)_index / lines.Length;
                if (_index >= lines.Length)
                    _index = 0;
                OnReceived(Encoding.ASCII.GetBytes(chunk));
                Progress = progress;
            }
            catch (Exception ex)
            {
                // An exception out of a timer callback would end the process.
                System.Diagnostics.Trace.WriteLine("FileSourceHandler " + Name + ": " + ex);
            }
            finally
            {
                Monitor.Exit(_playLock);
            }
        }
    }

    // Reads a serial port; every chunk of available bytes goes out through OnReceived.
    public class SerialSourceHandler : SourceHandler
    {
        private readonly string _port;
        private readonly int _baudRate;
        private readonly object _portLock = new object();
        private SerialPort _serial;

        public SerialSourceHandler(string id, string port, int baudRate)
            : base(id)
        {
            _port = port;
            _baudRate = baudRate;
        }

        public SerialSourceHandler(SerialPortConfig config)
            : this(ConfigOf(config).Port, config)
        {
        }

        public SerialSourceHandler(string id, SerialPortConfig config)
            : base(id)
        {
            ConfigOf(config);
            _port = config.Port;
            _baudRate = config.BaudRate;
        }

        private static SerialPortConfig ConfigOf(SerialPortConfig config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            return config;
        }

        protected override bool StartImpl()
        {
            lock (_portLock)
            {
                CloseSerial();
                var serial = new SerialPort(_port, _baudRate, Parity.None, 8, StopBits.One);
                serial.DataReceived += Serial_DataReceived;
                try
                {
                    serial.Open();
                }
                catch
                {
                    serial.DataReceived -= Serial_DataReceived;
                    serial.Dispose();
                    throw;
                }
                _serial = serial;
            }
            return true;
        }

        protected override void StopImpl()
        {
            lock (_portLock)
            {
                CloseSerial();
            }
        }

        protected override void WriteImpl(byte[] data)
        {
            lock (_portLock)
            {
                if (_serial == null || !_serial.IsOpen)
                    throw new InvalidOperationException("Serial port " + _port + " is not open.");
                _serial.Write(data, 0, data.Length);
            }
        }

        private void CloseSerial()
        {
            var serial = _serial;
            _serial = null;
            if (serial == null)
                return;
            serial.DataReceived -= Serial_DataReceived;
            try
            {
                if (serial.IsOpen)
                    serial.Close();
            }
            catch (IOException)
            {
            }
            serial.Dispose();
        }

        private void Serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var serial = (SerialPort)sender;
                int available = serial.IsOpen ? serial.BytesToRead : 0;
                if (available <= 0)
                    return;
                var buffer = new byte[available];
                int read = serial.Read(buffer, 0, available);
                if (read <= 0)
                    return;
                if (read < available)
                    Array.Resize(ref buffer, read);
                OnReceived(buffer);
            }
            catch (Exception ex)
            {
                // The port may be closed under our feet by Stop; nothing may leave this event thread.
                System.Diagnostics.Trace.WriteLine("SerialSourceHandler " + Name + ": " + ex.Message);
            }
        }
    }

    // A source without a device: Read injects data as if it had been received; writes go nowhere.
    public class VirtualSourceHandler : SourceHandler
    {
        public VirtualSourceHandler()
        {
        }

        public VirtualSourceHandler(string name)
            : base(name)
        {
        }

        public void Read(byte[] data)
        {
            OnReceived(data);
        }

        protected override void WriteImpl(byte[] data)
        {
        }
    }
}
