/*
 * Forwards UI events of the signal converter view to commands on the SignalConverterViewModel held
 * in DataContext. Pinning maps the check and uncheck events to two constants, and a bit click
 * passes the clicked BitWrapper's Id. The two focus handlers send focus as the text "True" or
 * "False". When focus is lost, they push the text box binding before the command runs. Value type
 * selection is the one handler that sets a view model property directly instead of running a
 * command.
 */
namespace CanGatewaySetup.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using GalaSoft.MvvmLight.Messaging;

    using Melmevo.DataSource;

    using CanGatewaySetup.Classes;
    using CanGatewaySetup.Enums;
    using CanGatewaySetup.Messages;
    using CanGatewaySetup.ViewModels;

    /// <summary>
    ///   Interaction logic for SignalConverter.xaml.
    /// </summary>
    public partial class SignalConverter : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalConverter"/> class.
        /// </summary>
        public SignalConverter()
        {
            this.InitializeComponent();            
        }        

        /// <summary>
        /// The cast runs on every access, so each handler reaches whatever view model DataContext
        /// holds at that moment.
        /// </summary>
        private SignalConverterViewModel ViewModel => (SignalConverterViewModel)this.DataContext;

        private void OnLoaded(object sender, RoutedEventArgs e) => this.ViewModel.ControlLoadedCommand.Execute(e);

        private void OnGridMouseUp(object sender, MouseButtonEventArgs e) => this.ViewModel.MouseUpCommand.Execute(e);

        private void OnUnitsTextChanged(object sender, TextChangedEventArgs e) => this.ViewModel.ConvertUnitsCommand.Execute(e);

        private void OnUnitsSelected(object sender, SelectionChangedEventArgs e) => this.ViewModel.UnitsSelectedCommand.Execute(e);

        private void OnPinnedChecked(object sender, RoutedEventArgs e) => this.ViewModel.PinnedChangedCommand.Execute(Constants.PinnedStateLocked);

        private void OnPinnedUnchecked(object sender, RoutedEventArgs e) => this.ViewModel.PinnedChangedCommand.Execute(Constants.PinnedStateUnlocked);

        /// <summary>
        /// The clicked element's DataContext must be a BitWrapper, and its Id tells the view model
        /// which visualised bit was hit.
        /// </summary>
        private void OnBitClicked(object sender, MouseButtonEventArgs e) =>
            this.ViewModel.VisualisedBitClickedCommand.Execute(((BitWrapper)((FrameworkElement)sender).DataContext).Id);

        private void OnValueTypeSelected(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is bound one way: a list swap must not push null into a view model
            var output = this.ViewModel.OutputSignalViewModel;
            // A change that only removes items, such as a cleared list, adds nothing and falls
            // through. An added item is applied only if it is a DataFormat wrapper that the output
            // signal currently offers in AvailableValueTypes.
            if (output != null && e.AddedItems.Count > 0 && e.AddedItems[0] is EnumWrapper<Melmevo.DataSource.DataFormat> valueType &&
                output.AvailableValueTypes.Contains(valueType))
            {
                output.SelectedValueType = valueType;
            }
        }

        /// <summary>
        /// The null-conditional skips the command entirely while there is no output signal view
        /// model.
        /// </summary>
        private void OnFactorOffsetFocusChanged(object sender, KeyboardFocusChangedEventArgs e) =>
            this.ViewModel.OutputSignalViewModel?.FactorOffsetGotKeyboardFocus.Execute(FocusState(sender, e));

        private void OnStartBitFocusChanged(object sender, KeyboardFocusChangedEventArgs e) =>
            this.ViewModel.OutputSignalViewModel?.StartBitGotKeyboardFocus.Execute(FocusState(sender, e));

        private static string FocusState(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The text reaches the view model while it still counts as focused
            var hasFocus = e.RoutedEvent == Keyboard.GotKeyboardFocusEvent;
            // For example, tabbing out of a text box first updates the binding source and then
            // yields "False". Entering a text box yields "True" with no update.
            if (!hasFocus)
            {
                ((TextBox)sender).GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }

            return hasFocus.ToString();
        }
    }
}
