using System;
using Windows.Devices.AllJoyn;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace AJAirconTest
{
    /// <summary>
    /// Lists the air conditioners found on the bus, one AJAirconDeviceUI row per unit.
    /// </summary>
    public sealed partial class MainPage : Page
    {
        private AJComm AJDevices;
        private DispatcherTimer pollingTimer;

        public MainPage()
        {
            this.InitializeComponent();

            AJDevices = new AJComm(new AllJoynBusAttachment());
            AJDevices.StartWatcher();
            listBox.ItemsSource = AJDevices.AJAirconsUI;

            // Temperature and humidity are read again every five seconds.
            pollingTimer = new DispatcherTimer();
            pollingTimer.Tick += PollingTimer_Tick;
            pollingTimer.Interval = TimeSpan.FromMilliseconds(5000);
            pollingTimer.Start();
        }

        private void PollingTimer_Tick(object sender, object e)
        {
            foreach (AJAirconDevice dev in AJDevices.AJAircons.Values)
                dev.UpdateProperties(false);
        }
    }
}
