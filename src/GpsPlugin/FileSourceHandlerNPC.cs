/*
 * Makes the file-based NMEA source handler observable. The setters for the enabled flag, status,
 * progress, file name, period and count each hand the value to the base class and then raise
 * PropertyChanged with that property's name. The file name is mirrored into
 * GpsPluginProperties.NmeaFileName. Assigning Properties pulls the stored name into the handler,
 * and every later FileName change is written back to that object.
 */
using System;
using System.Linq.Expressions;
using GnssTool.NMEA;
using GnssTool.NMEA.Sources;
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    /// <summary>
    /// FileSourceHandlerNPC - observablowy FileSourceHandler
    /// </summary>
    class FileSourceHandlerNPC : FileSourceHandler, System.ComponentModel.INotifyPropertyChanged
    {
        private GpsPluginProperties _properties;

        #region C-tori
        public FileSourceHandlerNPC()
            : base()
        {

        }
        /// <summary>
        /// The constructors only forward their arguments to FileSourceHandler. _properties stays
        /// null until Properties is assigned, so setting FileName before then throws.
        /// </summary>
        public FileSourceHandlerNPC(string fileName, int period, int count)
            : base(fileName, period, count)
        {
        }
        public FileSourceHandlerNPC(string id, string fileName, int period, int count)
            : base(id, fileName, period, count)
        {
        }
        #endregion
        
        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(Expression<Func<object>> expression)
        {
            OnPropertyChanged(Property.GetPropertyName(expression));
        }
        protected void OnPropertyChanged(string propertyName)
        {
            // A null event means no subscribers, and invoking it would throw, so the raise is
            // skipped.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Nove metode
        public override bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                base.IsEnabled = value;
                OnPropertyChanged(() => IsEnabled);
            }
        }
        public override SourceHandlerStatus Status
        {
            get
            {
                return base.Status;
            }
            protected set
            {
                base.Status = value;
                // One status change also announces IsPaused, IsRunning and IsStoped, so views
                // bound to any of the four refresh together.
                OnPropertyChanged(() => Status);
                OnPropertyChanged(() => IsPaused);
                OnPropertyChanged(() => IsRunning);
                OnPropertyChanged(() => IsStoped);
            }
        }
        public override double Progress
        {
            get
            {
                return base.Progress;
            }
            set
            {
                base.Progress = value;
                OnPropertyChanged(() => Progress);
            }
        }
        public GpsPluginProperties Properties
        {
            get { return _properties; }
            set 
            { 
                // The order matters because the FileName setter below stores into _properties.
                // Assigning the field first lets that write-back succeed and raises a FileName
                // notification for the loaded name.
                _properties = value; 
                FileName = _properties.NmeaFileName;
            }
        }
        public override string FileName
        {
            get
            {
                return base.FileName;
            }
            set
            {
                // The base is updated before the copy and the notification, so a handler reading
                // FileName sees the new name.
                base.FileName = value;
                _properties.NmeaFileName = value;
                OnPropertyChanged(() => FileName);
            }
        }
        public override int Period
        {
            get
            {
                return base.Period;
            }
            set
            {
                base.Period = value;
                // Raised after the base setter, so listeners read the new value through the
                // getter.
                OnPropertyChanged(() => Period);
            }
        }
        public override int Count
        {
            get { return base.Count; }
            set 
            { 
                base.Count = value; 
                OnPropertyChanged(()=>Count);
            }
        }

        #endregion
    }
}
