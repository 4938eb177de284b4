using Windows.UI.Xaml.Controls;

namespace AJAirconTest
{
    /// <summary>
    /// One unit's row: its name, temperature and humidity, and a switch bound to IsActive.
    /// </summary>
    public sealed partial class AJAirconDeviceUI : UserControl
    {
        public AJAirconDeviceUI(AJAirconDevice dev)
        {
            this.InitializeComponent();
            this.DataContext = dev;
        }
    }
}
