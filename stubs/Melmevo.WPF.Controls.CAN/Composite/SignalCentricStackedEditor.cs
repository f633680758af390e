// Stand-in for Melmevo's SignalCentricStackedEditor (Melmevo.WPF.Controls.CAN.Composite): a plain form that edits
// copies of a frame and its signal; the originals stay untouched, the caller takes PendingFrame and PendingSignal.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
using DataFormat = Melmevo.DataSource.DataFormat;

namespace Melmevo.WPF.Controls.CAN.Composite
{
    public class SignalCentricStackedEditor : UserControl
    {
        private readonly Grid frameForm = new Grid();
        private readonly Grid signalForm = new Grid();
        private DataFrame selectedDataFrame;
        private DataSignal selectedSignal;

        public SignalCentricStackedEditor()
        {
            AddTextBox(frameForm, "Message name", nameof(DataFrame.Name));
            AddTextBox(frameForm, "Identifier", nameof(DataFrame.Identifier), new IdentifierConverter());
            AddEditor(frameForm, "Extended identifier", new CheckBox(), CheckBox.IsCheckedProperty, nameof(DataFrame.IsExtended));
            AddTextBox(frameForm, "Message length (bytes)", nameof(DataFrame.DataLengthCode));

            AddTextBox(signalForm, "Signal name", nameof(DataSignal.Name));
            AddTextBox(signalForm, "Start bit", nameof(DataSignal.StartBit));
            AddTextBox(signalForm, "Length (bits)", nameof(DataSignal.Length));
            AddComboBox(signalForm, "Byte order", nameof(DataSignal.ByteOrder),
                new[] { (ByteOrder.Intel, "Intel (little endian)"), (ByteOrder.Motorola, "Motorola (big endian)") });
            AddComboBox(signalForm, "Value type", nameof(DataSignal.DataFormat),
                Enum.GetValues(typeof(DataFormat)).Cast<DataFormat>().Distinct().Select(f => (f, f.LocalisedString())).ToArray());
            AddTextBox(signalForm, "Factor", nameof(DataSignal.Scale));
            AddTextBox(signalForm, "Offset", nameof(DataSignal.Offset));
            AddTextBox(signalForm, "Minimum", nameof(DataSignal.Minimum));
            AddTextBox(signalForm, "Maximum", nameof(DataSignal.Maximum));
            AddTextBox(signalForm, "Unit", nameof(DataSignal.Units));

            var panel = new StackPanel();
            Grid.SetIsSharedSizeScope(panel, true);
            panel.Children.Add(new GroupBox { Header = "Message", Content = frameForm });
            panel.Children.Add(new GroupBox { Header = "Signal", Content = signalForm });
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public DataFrame SelectedDataFrame
        {
            get => selectedDataFrame;
            set
            {
                selectedDataFrame = value;
                PendingFrame = CopyOf(value);
                frameForm.DataContext = PendingFrame;
            }
        }

        public DataSignal SelectedSignal
        {
            get => selectedSignal;
            set
            {
                selectedSignal = value;
                PendingSignal = CopyOf(value);
                signalForm.DataContext = PendingSignal;
            }
        }

        public DataFrame PendingFrame { get; private set; }

        public DataSignal PendingSignal { get; private set; }

        private static T CopyOf<T>(T source) where T : class, new()
        {
            if (source == null)
            {
                return null;
            }
            var copy = new T();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                property.SetValue(copy, property.GetValue(source));
            }
            return copy;
        }

        private static void AddTextBox(Grid form, string label, string path, IValueConverter converter = null)
        {
            AddEditor(form, label, new TextBox(), TextBox.TextProperty, path, converter);
        }

        private static void AddComboBox<T>(Grid form, string label, string path, (T Value, string Text)[] choices)
        {
            var comboBox = new ComboBox { SelectedValuePath = nameof(ComboBoxItem.Tag) };
            foreach (var choice in choices)
            {
                comboBox.Items.Add(new ComboBoxItem { Content = choice.Text, Tag = choice.Value });
            }
            AddEditor(form, label, comboBox, ComboBox.SelectedValueProperty, path);
        }

        private static void AddEditor(Grid form, string label, FrameworkElement editor, DependencyProperty property, string path,
            IValueConverter converter = null)
        {
            if (form.ColumnDefinitions.Count == 0)
            {
                form.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "Labels" });
                form.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 150 });
            }
            var row = form.RowDefinitions.Count;
            form.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var text = new Label { Content = label, Target = editor };
            Grid.SetRow(text, row);
            form.Children.Add(text);

            editor.Margin = new Thickness(2);
            editor.VerticalAlignment = VerticalAlignment.Center;
            editor.SetBinding(property, new Binding(path)
            {
                Mode = BindingMode.TwoWay,
                ValidatesOnExceptions = true,
                Converter = converter
            });
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            form.Children.Add(editor);
        }

        private sealed class IdentifierConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return $"0x{value:X}";
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var text = ((string)value).Trim();
                return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    ? uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                    : uint.Parse(text, CultureInfo.InvariantCulture);
            }
        }
    }
}
