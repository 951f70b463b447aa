// Stand-in for DesktopAlert.DesktopAlertBase (not served): a small topmost window that fades out after a delay.
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DesktopAlert
{
    public class DesktopAlertBase : Window
    {
        private readonly DispatcherTimer _delayTimer = new DispatcherTimer();

        public DesktopAlertBase()
        {
            Topmost = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            WindowStyle = WindowStyle.ToolWindow;
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 200;
            _delayTimer.Tick += (s, e) => FadeOut();
        }

        /// <summary>Shows the alert in the bottom right corner of the work area.</summary>
        public void BeginAlert()
        {
            _delayTimer.Stop();
            BeginAnimation(OpacityProperty, null);
            Opacity = 1;
            Show();
            Left = SystemParameters.WorkArea.Right - ActualWidth;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight;
        }

        /// <summary>Hides the alert once the fade-out delay has passed.</summary>
        public void EndAlert()
        {
            _delayTimer.Start();
        }

        public void SetFadeoutDelay(double seconds)
        {
            _delayTimer.Interval = TimeSpan.FromSeconds(seconds);
        }

        public void RemoveDelayTimer()
        {
            _delayTimer.Stop();
        }

        private void FadeOut()
        {
            _delayTimer.Stop();
            var fade = new DoubleAnimation(0, TimeSpan.FromSeconds(0.5));
            fade.Completed += (s, e) => Hide();
            BeginAnimation(OpacityProperty, fade);
        }
    }
}
