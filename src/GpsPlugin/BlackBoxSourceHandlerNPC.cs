/*
 * Makes the black-box source handler observable. The setters for the enabled flag, status,
 * progress, file name and speed factor each pass the value to the base class and then raise
 * PropertyChanged for that property. The file name is kept in step with a GpsPluginProperties
 * object in both directions. Assigning Properties loads BlackBoxFileName into FileName, and
 * setting FileName writes the name back. Properties must therefore be assigned before FileName is
 * set.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using GnssTool.NMEA;
using GnssTool.NMEA.Sources;
using WELNEVEL.SystemEx;


namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    /// <summary>
    /// BlackBoxSourceHandlerNPC
    /// </summary>
    class BlackBoxSourceHandlerNPC : BlackBoxSourceHandler, INotifyPropertyChanged
    {
        private NmeaCasterNPC caster;
        private GpsPluginProperties _properties;

        public BlackBoxSourceHandlerNPC(NmeaCasterNPC caster)
            : base(caster)
        {
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(Expression<Func<object>> expression)
        {
            // Setters name a property with a lambda rather than a string literal, and
            // Property.GetPropertyName supplies the name that the string overload raises.
            OnPropertyChanged(Property.GetPropertyName(expression));
        }
        protected void OnPropertyChanged(string propertyName)
        {
            // An event with no subscribers is null, so this check avoids a NullReferenceException
            // when nothing is bound.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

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
                // Besides Status, the three state properties are announced, so anything bound to
                // IsPaused, IsRunning or IsStoped re-reads them after every status change.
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
                // The field is assigned before FileName because the FileName setter writes into
                // _properties. A null value throws here when BlackBoxFileName is read.
                _properties = value;
                FileName = _properties.BlackBoxFileName;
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
                base.FileName = value;
                // While _properties is still null, this line throws, so FileName can only be set
                // after Properties has been assigned.
                _properties.BlackBoxFileName = value;
                OnPropertyChanged(() => FileName);
            }
        }
        public override int SpeedFactor
        {
            get
            {
                return base.SpeedFactor;
            }
            set
            {
                base.SpeedFactor = value;
                OnPropertyChanged(() => SpeedFactor);
            }
        }
    }
}
