/*
 * A user control whose code only loads its XAML content; it has no handlers.
 */
namespace CanGatewaySetup.Controls
{
    using System.Windows.Controls;

    public partial class VehicleCanSelectionControl : UserControl
    {
        public VehicleCanSelectionControl()
        {
            this.InitializeComponent();
        }
    }
}
