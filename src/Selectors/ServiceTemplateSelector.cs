using Eonevpn.Core.Services;
using System.Windows;
using System.Windows.Controls;

namespace ELSAZO.App.Selectors
{
    public class ServiceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ServiceItemTemplate { get; set; }
        public DataTemplate ServiceEmptyItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(
            object item,
            DependencyObject container)
        {
            // Without a FrameworkElement there is nothing to search resources from, so the base
            // selector's null is returned; the same happens for items that aren't
            // ServiceItemModel.
            var element = container as FrameworkElement;
            if (element == null)
                return base.SelectTemplate(item, container);

            if (!(item is ServiceItemModel service))
                return base.SelectTemplate(item, container);

            // Used services get ServiceItemTemplate and unused ones ServiceEmptyItemTemplate. A
            // property value takes priority over the resource of the same key.
            if (service.IsUsed)
                return ServiceItemTemplate
                    ?? element.FindResource("ServiceItemTemplate") as DataTemplate;

            return ServiceEmptyItemTemplate
                ?? element.FindResource("ServiceEmptyItemTemplate") as DataTemplate;
        }
    }
}
