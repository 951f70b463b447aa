// Stand-in for the Xceed WPF toolkit (not served): BusyIndicator and WatermarkTextBox under its XAML namespace.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>Shows its BusyContent over its content while IsBusy.</summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator));
        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator));
        public static readonly DependencyProperty ProgressBarStyleProperty = DependencyProperty.Register("ProgressBarStyle", typeof(Style), typeof(BusyIndicator));

        public BusyIndicator()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("IsBusy") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent, Converter = new InverseConverter() });
            grid.AppendChild(content);
            var busy = new FrameworkElementFactory(typeof(ContentPresenter));
            busy.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            busy.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            busy.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding("BusyContent") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            busy.SetBinding(VisibilityProperty, new System.Windows.Data.Binding("IsBusy") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
            grid.AppendChild(busy);
            // The template shows only BusyContent, centred over the content, without the toolkit's
            // overlay and progress bar, so ProgressBarStyle is stored but used by nothing.
            Template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = grid };
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        public Style ProgressBarStyle
        {
            get { return (Style)GetValue(ProgressBarStyleProperty); }
            set { SetValue(ProgressBarStyleProperty, value); }
        }

        private class InverseConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) { return !(bool)value; }
            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) { return !(bool)value; }
        }
    }

    /// <summary>
    /// This stub adds no Watermark property, unlike the toolkit's, which shows a watermark while
    /// the box is empty.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
    }
}
