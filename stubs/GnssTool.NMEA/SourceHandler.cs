// Stand-in for GnssTool.NMEA (not served): SourceHandler, the base of every NMEA data source (start/stop/pause, receive, write, registry by name).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace GnssTool.NMEA
{
    public delegate void NmeaEventHandler<T>(SourceHandler sender, T e);

    public enum SourceHandlerStatus
    {
        Stopped,
        Running,
        Paused
    }

    public abstract class SourceHandler : IDisposable
    {
        // Live sources by name; a newer source with the same name replaces the entry.
        private static readonly ConcurrentDictionary<string, SourceHandler> Registry = new ConcurrentDictionary<string, SourceHandler>();
        private static readonly ConcurrentDictionary<string, int> Counters = new ConcurrentDictionary<string, int>();

        private readonly string _name;
        private volatile SourceHandlerStatus _status = SourceHandlerStatus.Stopped;
        private volatile bool _isEnabled = true;
        private int _disposed;

        internal event Action<SourceHandler, byte[]> Received;
        internal event Action<SourceHandler, byte[]> Sent;

        protected SourceHandler()
            : this(null)
        {
        }

        protected SourceHandler(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                string type = GetType().Name;
                name = type + "-" + Counters.AddOrUpdate(type, 1, (k, n) => n + 1);
            }
            _name = name;
            Registry[_name] = this;
        }

        public string Name
        {
            get { return _name; }
        }

        public virtual bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        public virtual SourceHandlerStatus Status
        {
            get { return _status; }
            protected set { _status = value; }
        }

        public bool IsRunning
        {
            get { return Status == SourceHandlerStatus.Running; }
        }

        public bool IsPaused
        {
            get { return Status == SourceHandlerStatus.Paused; }
        }

        public bool IsStoped
        {
            get { return Status == SourceHandlerStatus.Stopped; }
        }

        public static SourceHandler GetSource(string name)
        {
            SourceHandler source;
            return name != null && Registry.TryGetValue(name, out source) ? source : null;
        }

        // No lock around the *Impl calls: subclasses take their own locks there (and in their
        // property setters around Stop), so a lock here could invert the lock order.
        public void Start()
        {
            if (Status == SourceHandlerStatus.Paused)
                Pause();
            else if (Status == SourceHandlerStatus.Stopped && StartImpl())
                Status = SourceHandlerStatus.Running;
        }

        public void Stop()
        {
            StopImpl();
            Status = SourceHandlerStatus.Stopped;
        }

        // Running -> Paused, Paused -> Running; the status is set before PauseImpl runs.
        public void Pause()
        {
            SourceHandlerStatus old = Status;
            if (old == SourceHandlerStatus.Stopped)
                return;
            Status = old == SourceHandlerStatus.Running ? SourceHandlerStatus.Paused : SourceHandlerStatus.Running;
            if (!PauseImpl())
                Status = old;
        }

        public void Write(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            WriteImpl(data);
            OnSent(data);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
                return;
            try
            {
                Disposing();
                Stop();
            }
            finally
            {
                // Remove the registry entry only if it is still this source.
                ((ICollection<KeyValuePair<string, SourceHandler>>)Registry).Remove(new KeyValuePair<string, SourceHandler>(_name, this));
            }
        }

        protected void OnReceived(byte[] data)
        {
            if (data == null || !IsEnabled || Status != SourceHandlerStatus.Running)
                return;
            var handler = Received;
            if (handler != null)
                handler(this, data);
        }

        protected void OnSent(byte[] data)
        {
            var handler = Sent;
            if (handler != null)
                handler(this, data);
        }

        protected virtual bool StartImpl()
        {
            return true;
        }

        protected virtual void StopImpl()
        {
        }

        protected virtual bool PauseImpl()
        {
            return true;
        }

        protected abstract void WriteImpl(byte[] data);

        protected virtual void Disposing()
        {
        }
    }
}
