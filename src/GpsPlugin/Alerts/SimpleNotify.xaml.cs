/*
 * A desktop alert that shows a single text message; the window uses itself as DataContext, so the
 * XAML can bind to Message, and each set of Message is reported through PropertyChanged.
 */
using DesktopAlert;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    /// <summary>
    /// An interaction logic for SimpleNotify.xaml
    /// </summary>
    public partial class SimpleNotify : DesktopAlertBase, INotifyPropertyChanged
    {
        private string _message;
        public SimpleNotify()
        {
            InitializeComponent();
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Public properties
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                // The setter does not compare old and new text, so Raise is called on every
                // assignment.
                PropertyChanged.Raise(() => Message);
            }
        }
        #endregion
    }
}
