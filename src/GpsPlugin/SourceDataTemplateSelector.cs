/*
 * Chooses the data template for a source configuration from its runtime type. `SelectTemplate`
 * returns `NoneConfigTemplate` for null items and for any type other than serial, file or
 * black-box.
 */
using System.Windows.Controls;
using System.Windows;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    public class SourceDataTemplateSelector : DataTemplateSelector
    {
        #region Properties
        public DataTemplate SerialSourceConfigTemplate { get; set; }

        public DataTemplate FileSourceConfigTemplate { get; set; }

        public DataTemplate BlackBoxSourceConfigTemplate { get; set; }

        public DataTemplate NoneConfigTemplate { get; set; }
        #endregion

        /// <summary>
        /// The checks run in order and the first match wins, so a type deriving from an
        /// earlier-checked type gets that earlier template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                if (item is SerialSourceConfig)
                {
                    return SerialSourceConfigTemplate;
                }
                else if (item is FileSourceConfig)
                {
                    return FileSourceConfigTemplate;
                }
                else if (item is BlackBoxSourceConfig)
                {
                    return BlackBoxSourceConfigTemplate;
                }
            }

            return NoneConfigTemplate;
        }
    }
}
