/*
 * Chooses a XAML resource template by node type: SignalTemplate, MessageTemplate or FileTemplate,
 * found from the container. Items of other types, or containers that aren't FrameworkElements, get
 * null. FindResource throws if a key can't be resolved.
 */
using System.Windows;
using System.Windows.Controls;

namespace CanGatewaySetup.Controls.Explorer
{
    internal sealed class MessageDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(container is FrameworkElement element))
                return null;

            switch (item)
            {
                case SignalModel _:
                    return element.FindResource("SignalTemplate") as DataTemplate;
                case MessageModel _:
                    return element.FindResource("MessageTemplate") as DataTemplate;
                case FileModel _:
                    return element.FindResource("FileTemplate") as DataTemplate;
            }

            return null;
        }
    }
}
