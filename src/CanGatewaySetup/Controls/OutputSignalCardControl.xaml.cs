namespace CanGatewaySetup.Controls
{
    using System.Windows.Controls;
    using System.Windows.Input;

    using CanGatewaySetup.Classes;

    /// <summary>
    /// A signal card on the output board: its mouse events go to the main view model, with the card as their source.
    /// </summary>
    public partial class OutputSignalCardControl : UserControl
    {
        public OutputSignalCardControl()
        {
            this.InitializeComponent();
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the event args are passed; sender is not, so the view model has to read the
            // card from them.
            IocProvider.Instance.MainViewModel.PreviewMouseButtonDownCommand.Execute(e);
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            IocProvider.Instance.MainViewModel.PreviewMouseMoveCommand.Execute(e);
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IocProvider.Instance.MainViewModel.PreviewMouseButtonUpCommand.Execute(e);
        }
    }
}
