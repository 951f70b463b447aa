// Stand-in for GnssTool.NMEA (not served): NmeaCaster, which gathers the sources' bytes into NMEA lines, checks and parses them, and watches for silent sources.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using GnssTool.NMEA.Sentences;

namespace GnssTool.NMEA
{
    public class NmeaCaster
    {
        private const int MaxLineLength = 4096;
        private const int CheckPeriodMs = 500;
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        private readonly object _lock = new object();
        private readonly List<SourceState> _states = new List<SourceState>();
        private readonly Timer _timeoutTimer;
        private int _checking;
        private volatile int _timeoutInterval = 5;
        private volatile bool _isChecksumEnabled;

        public event NmeaEventHandler<byte[]> Raw;
        public event NmeaEventHandler<string> CorrectSentence;
        public event NmeaEventHandler<Sentence> ParsedSentence;
        public event NmeaEventHandler<bool> Timeout;

        public NmeaCaster()
        {
            _timeoutTimer = new Timer(CheckTimeouts, null, CheckPeriodMs, CheckPeriodMs);
        }

        public NmeaCaster(SourceHandler[] sources)
            : this()
        {
            if (sources != null)
            {
                foreach (var source in sources)
                    AddSource(source);
            }
        }

        // Seconds of silence after which a source is reported as timed out (0 or less: never).
        public int TimeoutInterval
        {
            get { return _timeoutInterval; }
            set { _timeoutInterval = value; }
        }

        public bool IsChecksumEnabled
        {
            get { return _isChecksumEnabled; }
            set { _isChecksumEnabled = value; }
        }

        // A new snapshot on every call (list bindings refresh only when a new object comes back).
        public List<SourceHandler> Sources
        {
            get
            {
                lock (_lock)
                {
                    return _states.Select(s => s.Source).ToList();
                }
            }
        }

        public virtual void AddSource(SourceHandler source)
        {
            if (source == null)
                return;
            lock (_lock)
            {
                if (Find(source) != null)
                    return;
                _states.Add(new SourceState(source, Clock.ElapsedMilliseconds));
                source.Received += Source_Received;
            }
        }

        public virtual void RemoveSource(SourceHandler source)
        {
            if (source == null)
                return;
            lock (_lock)
            {
                RemoveState(Find(source));
            }
        }

        public virtual void RemoveSource(string id)
        {
            lock (_lock)
            {
                foreach (var state in _states.Where(s => s.Source.Name == id).ToArray())
                    RemoveState(state);
            }
        }

        public virtual void ClearSources()
        {
            lock (_lock)
            {
                foreach (var state in _states.ToArray())
                    RemoveState(state);
            }
        }

        // Caller holds _lock.
        private SourceState Find(SourceHandler source)
        {
            return _states.FirstOrDefault(s => ReferenceEquals(s.Source, source));
        }

        // Caller holds _lock.
        private void RemoveState(SourceState state)
        {
            if (state == null)
                return;
            state.Source.Received -= Source_Received;
            _states.Remove(state);
            lock (state.Sync)
            {
                state.Removed = true;
            }
        }

        private void Source_Received(SourceHandler source, byte[] data)
        {
            SourceState state;
            lock (_lock)
            {
                state = Find(source);
            }
            if (state == null)
                return;

            bool wasTimedOut;
            var items = new List<KeyValuePair<string, Sentence>>();
            lock (state.Sync)
            {
                if (state.Removed)
                    return;
                state.LastReceived = Clock.ElapsedMilliseconds;
                wasTimedOut = state.TimedOut;
                state.TimedOut = false;
                foreach (byte b in data)
                {
                    char c = (char)b;
                    if (c == '\n')
                    {
                        string line = state.Buffer.ToString().TrimEnd('\r');
                        state.Buffer.Length = 0;
                        HandleLine(state, line, items);
                    }
                    else if (state.Buffer.Length < MaxLineLength)
                    {
                        state.Buffer.Append(c);
                    }
                    else
                    {
                        state.Buffer.Length = 0; // no line end in sight: garbage
                    }
                }
            }

            // Events go out with no lock held.
            if (wasTimedOut)
                Raise(Timeout, source, false);
            Raise(Raw, source, data);
            foreach (var item in items)
            {
                Raise(CorrectSentence, source, item.Key);
                if (item.Value != null)
                    Raise(ParsedSentence, source, item.Value);
            }
        }

        // Caller holds state.Sync. Adds (line, parsed sentence or null) for a kept line.
        private void HandleLine(SourceState state, string line, List<KeyValuePair<string, Sentence>> items)
        {
            if (line.Length == 0 || (line[0] != '$' && line[0] != '!'))
                return;
            if (IsChecksumEnabled && !HasValidChecksum(line))
                return;
            Sentence parsed = null;
            try
            {
                parsed = line[0] == '$' ? (Sentence)new ParametricSentence(line) : state.AddFragment(line);
            }
            catch (Exception)
            {
                // Malformed line: no parsed sentence for it.
            }
            items.Add(new KeyValuePair<string, Sentence>(line, parsed));
        }

        // "*hh" must follow the body and equal the XOR of the characters between the start character and '*'.
        private static bool HasValidChecksum(string line)
        {
            int star = line.LastIndexOf('*');
            if (star < 1 || line.Length - star - 1 < 2)
                return false;
            int expected;
            if (!int.TryParse(line.Substring(star + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out expected))
                return false;
            int sum = 0;
            for (int i = 1; i < star; i++)
                sum ^= line[i];
            return sum == expected;
        }

        private void CheckTimeouts(object unused)
        {
            if (Interlocked.Exchange(ref _checking, 1) == 1)
                return;
            try
            {
                long limit = TimeoutInterval * 1000L;
                if (limit <= 0)
                    return;
                SourceState[] states;
                lock (_lock)
                {
                    states = _states.ToArray();
                }
                long now = Clock.ElapsedMilliseconds;
                foreach (var state in states)
                {
                    bool fire = false;
                    lock (state.Sync)
                    {
                        if (!state.Removed && !state.TimedOut && now - state.LastReceived >= limit)
                        {
                            state.TimedOut = true;
                            fire = true;
                        }
                    }
                    if (fire)
                        Raise(Timeout, state.Source, true);
                }
            }
            finally
            {
                Interlocked.Exchange(ref _checking, 0);
            }
        }

        // A throwing subscriber must not break a source's thread (timer threads would end the process).
        private static void Raise<T>(NmeaEventHandler<T> handler, SourceHandler source, T e)
        {
            if (handler == null)
                return;
            try
            {
                handler(source, e);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("NmeaCaster: event handler failed: " + ex);
            }
        }

        private sealed class SourceState
        {
            public readonly SourceHandler Source;
            public readonly object Sync = new object();
            public readonly StringBuilder Buffer = new StringBuilder();
            // Unfinished encapsulation messages by formatter and sequence id.
            private readonly Dictionary<string, List<string>> _fragments = new Dictionary<string, List<string>>();
            public long LastReceived;
            public bool TimedOut;
            public bool Removed;

            public SourceState(SourceHandler source, long now)
            {
                Source = source;
                LastReceived = now;
            }

            // !aaFFF,total,number,seqId,channel,payload,fill*hh: returns the group once the last fragment is in, else null.
            public EncapsulationGroup AddFragment(string line)
            {
                string address;
                string[] fields = Sentence.Split(line, out address);
                int total = int.Parse(fields[0], CultureInfo.InvariantCulture);
                int number = int.Parse(fields[1], CultureInfo.InvariantCulture);
                if (total < 1 || number < 1 || number > total)
                    throw new FormatException("Bad fragment numbering: " + line);
                if (total == 1)
                    return new EncapsulationGroup(new[] { line });

                string key = address.Substring(2) + "," + fields[2];
                List<string> parts;
                if (number == 1)
                {
                    parts = new List<string>();
                    _fragments[key] = parts;
                }
                else if (!_fragments.TryGetValue(key, out parts) || parts.Count != number - 1)
                {
                    _fragments.Remove(key); // out of order or missing start: drop it
                    return null;
                }
                parts.Add(line);
                if (number < total)
                    return null;
                _fragments.Remove(key);
                return new EncapsulationGroup(parts);
            }
        }
    }
}
