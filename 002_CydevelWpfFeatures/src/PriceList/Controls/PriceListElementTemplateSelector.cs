using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.PriceList;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    /// <summary>
    /// Price list rows mix folders (categories) and products, so a folder gets CategoryTemplate
    /// and anything else ProductTemplate.
    /// </summary>
    public class PriceListElementTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CategoryTemplate { get; set; }

        public DataTemplate ProductTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return item is IFolder ? CategoryTemplate : ProductTemplate;
        }
    }
}
