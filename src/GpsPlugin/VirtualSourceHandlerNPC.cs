/*
 * Adds PropertyChanged notifications to the virtual source handler for IsEnabled and Status. Its
 * constructors pass through to VirtualSourceHandler, with or without a name.
 */
using System;
using System.Linq.Expressions;
using GnssTool.NMEA;
using GnssTool.NMEA.Sources;
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    class VirtualSourceHandlerNPC : VirtualSourceHandler, System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Property.GetPropertyName turns the lambda a setter passes into the property name handed
        /// to the string overload.
        /// </summary>
        protected void OnPropertyChanged(Expression<Func<object>> expression)
        {
            OnPropertyChanged(Property.GetPropertyName(expression));
        }
        protected void OnPropertyChanged(string propertyName)
        {
            // Skips raising when no handler is attached, since a null event would throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region C-tori
        public VirtualSourceHandlerNPC()
            : base()
        {
        }
        public VirtualSourceHandlerNPC(string name)
            : base(name)
        {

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
                // Raised after the base assignment, so the handler sees the updated flag.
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
                // Status, IsPaused, IsRunning and IsStoped are announced one after another, so
                // every binding to the handler's state refreshes after a single status change.
                OnPropertyChanged(() => Status);
                OnPropertyChanged(() => IsPaused);
                OnPropertyChanged(() => IsRunning);
                OnPropertyChanged(() => IsStoped);
            }
        }
    }
}
