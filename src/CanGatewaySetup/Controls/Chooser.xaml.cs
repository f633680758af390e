namespace CanGatewaySetup.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    using GalaSoft.MvvmLight.Messaging;

    using CanGatewaySetup.Enums;
    using Messages;

    /// <summary>
    /// Defines the <see cref="Chooser" />.
    /// </summary>
    public partial class Chooser : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Chooser"/> class.
        /// </summary>
        public Chooser()
        {
            this.InitializeComponent();

            // This control is the recipient. Handle runs for every SetWorkflowMessage sent through
            // Messenger.Default.
            Messenger.Default.Register<SetWorkflowMessage>(this, Handle);
        }
        
        private void Handle(SetWorkflowMessage message)
        {
            // The chooser hides whatever workflow was chosen; message.Workflow is never read.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
