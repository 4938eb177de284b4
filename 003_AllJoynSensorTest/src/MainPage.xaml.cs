/*
 * Shows AllJoyn sensor readings and sensor events in two list boxes. The constructor creates the
 * log, builds the device communicator on a new bus attachment, subscribes to its sensor events,
 * starts its watcher, and then starts a five-second timer that polls all sensor data. Events are
 * posted to the UI thread through the dispatcher captured at construction. Both lists scroll to
 * their newest entry.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Core;
using Windows.ApplicationModel.Core;
using Windows.Devices.AllJoyn;

namespace AllJoynSensorTest
{
    public sealed partial class MainPage : Page
    {
        private DispatcherTimer pollingTimer;
        private AJComm AJDevices;
        private CoreDispatcher coreDispatcher;
        public AJSensorLog SensorLog { get; set; }

        public MainPage()
        {
            this.InitializeComponent();

            SensorLog = new AJSensorLog();
            // Kept so the event handler can post list updates back to the UI thread.
            coreDispatcher = CoreApplication.MainView.Dispatcher;

            AJDevices = new AJComm(new AllJoynBusAttachment());
            AJDevices.AJSensorEventReceived += AJDevices_AJSensorEventReceived;

            AJDevices.StartWatcher();

            pollingTimer = new DispatcherTimer();
            pollingTimer.Tick += PollingTimer_Tick;
            pollingTimer.Interval = TimeSpan.FromMilliseconds(5000);
            pollingTimer.Start();

            // Data sources use lists
            this.listBox.ItemsSource = SensorLog.SensorData;
            this.listBox1.ItemsSource = SensorLog.SensorEvents;
        }

        private async void AJDevices_AJSensorEventReceived(object sender, AJSensorEvent args)
        {
            await this.coreDispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () => {
                SensorLog.SensorEvents.Add(args);
                // Count - 1 selects the entry just added; with 3 events that is index 2.
                this.listBox1.SelectedIndex = SensorLog.SensorEvents.Count - 1;
                // Scroll the list to the bottom
                this.listBox1.ScrollIntoView(this.listBox1.SelectedItem);
            });
        }

        private async void PollingTimer_Tick(object sender, object e)
        {
            // DispatcherTimer ticks on the UI thread, so code after the await runs there too; each
            // tick appends a whole batch.
            foreach (AJSensorData x in await AJDevices.getSensorDataAll())
            {
                SensorLog.SensorData.Add(x);
            }

            // Scroll the list to the bottom
            this.listBox.SelectedIndex = SensorLog.SensorData.Count - 1;
            this.listBox.ScrollIntoView(this.listBox.SelectedItem);
        }
    }
}
