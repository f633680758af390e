namespace CanGatewaySetup.Controls
{
    using System.Windows;
    using System.Windows.Controls;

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
    }
}
