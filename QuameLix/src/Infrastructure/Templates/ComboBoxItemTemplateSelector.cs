/*
 * Picks one template for items shown in a ComboBox drop-down and another for the closed box's
 * selected item.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuameLix.Infrastructure.Templates
{
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedTemplate
        {
            get;
            set;
        }

        public DataTemplate DropDownTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Drop-down items sit inside a ComboBoxItem container and the selection box content
            // has none, so a missing ancestor means SelectedTemplate.
            return VisualHelpers.GetVisualParent<ComboBoxItem>(container) != null ? this.DropDownTemplate : this.SelectedTemplate;
        }
    }
}
