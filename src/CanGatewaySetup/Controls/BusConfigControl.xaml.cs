namespace CanGatewaySetup.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Defines the <see cref="BusConfigControl" />.
    /// </summary>
    internal partial class BusConfigControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BusConfigControl"/> class.
        /// </summary>
        public BusConfigControl()
        {
            // InitializeComponent loads the XAML markup; named elements are null until it has run.
            this.InitializeComponent();
        }
    }
}
