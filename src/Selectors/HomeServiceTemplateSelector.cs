/*
 * Picks the template for each home-screen service entry: a ServiceItemModel with IsUsed true gets
 * the used-item template, otherwise the empty-slot one.
 */
using Eonevpn.Core.Services;
using System.Windows;
using System.Windows.Controls;

namespace ELSAZO.App.Selectors
{
    public class HomeServiceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HomeServiceItemTemplate { get; set; }
        public DataTemplate HomeServiceEmptyItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(
            object item,
            DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (element == null)
                return base.SelectTemplate(item, container);

            if (!(item is ServiceItemModel service))
                return base.SelectTemplate(item, container);

            // A template set as a property wins; only when it is null is a resource with the same
            // key searched from the container upward, and FindResource throws if the key is
            // absent.
            if (service.IsUsed)
                return HomeServiceItemTemplate
                    ?? element.FindResource("HomeServiceItemTemplate") as DataTemplate;

            return HomeServiceEmptyItemTemplate
                ?? element.FindResource("HomeServiceEmptyItemTemplate") as DataTemplate;
        }
    }
}
