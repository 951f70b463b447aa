/*
 * Makes the serial-port NMEA source handler observable by overriding IsEnabled and the Status
 * setter to raise PropertyChanged once the base class has taken the new value. The constructors
 * only pass their id, port, baud rate or SerialPortConfig through to SerialSourceHandler.
 */
using System;
using GnssTool.NMEA.Sources;
using GnssTool.NMEA;
using System.ComponentModel;
using WELNEVEL.SystemEx;
using System.Linq.Expressions;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    /// <summary>
    /// SerialSourceHandlerNPC
    /// </summary>
    class SerialSourceHandlerNPC : SerialSourceHandler, INotifyPropertyChanged
    {
        public override bool IsEnabled
        {
            get { return base.IsEnabled; }
            // The notification follows the base assignment, so a listener reading IsEnabled in its
            // handler sees the new value.
            set { base.IsEnabled = value; OnPropertyChanged(() => IsEnabled); }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(Expression<Func<object>> expression)
        {
            OnPropertyChanged(Property.GetPropertyName(expression));
        }
        protected void OnPropertyChanged(string propertyName)
        {
            // Without subscribers the event is null, and the check keeps the raise from throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region SerialSourceHandler Members and Constructor
        public SerialSourceHandlerNPC(string id, string port, int baudRate)
            : base(id, port, baudRate)
        {
        }
        public SerialSourceHandlerNPC(SerialPortConfig config)
            : base(config)
        {
        }
        public SerialSourceHandlerNPC(string id, SerialPortConfig config)
            : base(id, config)
        {
        }
        #endregion
        public override SourceHandlerStatus Status
        {
            get
            {
                return base.Status;
            }
            protected set
            {
                base.Status = value;
                // The extra notifications let bindings on IsPaused, IsRunning and IsStoped refresh
                // whenever Status changes.
                OnPropertyChanged(() => Status);
                OnPropertyChanged(() => IsPaused);
                OnPropertyChanged(() => IsRunning);
                OnPropertyChanged(() => IsStoped);
            }
        }
    }
}
