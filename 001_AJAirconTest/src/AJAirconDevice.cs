/*
 * Wraps the AllJoyn proxies for one air conditioner and its temperature and humidity sensors in a
 * XAML dependency object, so that UI bindings can show and change the unit's state. The nested
 * consumer holder relays the conditioner's property-changed signal and session loss as events that
 * name the owning device. A property-changed signal makes the device re-read the active flag, and
 * UpdateProperties pulls the sensor readings. Setting IsActive stores the value and sends it to
 * the unit in the background. This means Consumers.Aircon must be assigned before IsActive is
 * changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Windows.Devices.AllJoyn;
using Windows.UI.Xaml;

using com.example.JEM1427AirConditioner;

using com.example.CurrentHumidity;
using com.example.CurrentTemperature;

namespace AJAirconTest
{
    public class AJAirconDevice : Windows.UI.Xaml.DependencyObject
    {
        /// <summary>
        /// Holds the proxies for one device and forwards the conditioner's events with the owning
        /// device as sender, so listeners need not map proxies back to devices.
        /// </summary>
        public class AJConsumers
        {
            public delegate void AJSessionLostEventHandler(AJAirconDevice sender, AllJoynSessionLostEventArgs args);
            public delegate void AirconPropertyChangedReceivedEventHandler(AJAirconDevice sender, JEM1427AirConditionerPropertyChangedReceivedEventArgs args);
            
            /// <summary>
            /// A “on stdby” status toggle control 
            /// </summary>
            private JEM1427AirConditionerConsumer _Aircon;

            /// <summary>
            /// Each assignment subscribes a new pair of handlers to the given proxy, so assigning
            /// the same proxy twice makes every signal and session loss raise the events twice.
            /// </summary>
            public JEM1427AirConditionerConsumer Aircon
            { 
                get { return _Aircon; }
                set { _Aircon = value;
                    _Aircon.Signals.PropertyChangedReceived += (JEM1427AirConditionerSignals sender, JEM1427AirConditionerPropertyChangedReceivedEventArgs args) => { AirconPropertyChangedReceived(ownerDevice, args); };
                    _Aircon.SessionLost += (JEM1427AirConditionerConsumer sender, AllJoynSessionLostEventArgs args) => { AJSessionLost(ownerDevice, args); };
                }
            }
                           
            /// <summary>
            /// Current Humidity of the air conditioner 
            /// </summary>
            public CurrentHumidityConsumer CurrentHumidity;
            
            /// <summary>
            /// Current measured temperature from the Air Conditioning Unit 
            /// </summary>
            public CurrentTemperatureConsumer CurrentTemperature;
            
            public event AJSessionLostEventHandler AJSessionLost;
            public event AirconPropertyChangedReceivedEventHandler AirconPropertyChangedReceived;

            /// <summary>
            /// Set once by the constructor and used as the sender for both relayed events.
            /// </summary>
            private AJAirconDevice ownerDevice;

            private void Aircon_AJSessionLost(JEM1427AirConditionerConsumer sender, AllJoynSessionLostEventArgs args)
            {
                AJSessionLost(ownerDevice,args);
            }
            
            private void Aircon_AirconPropertyChangedReceived(JEM1427AirConditionerSignals sender, JEM1427AirConditionerPropertyChangedReceivedEventArgs args)
            {
                AirconPropertyChangedReceived(ownerDevice, args);
            }

            public AJConsumers(AJAirconDevice ownerdev)
            {
                ownerDevice = ownerdev;
            }
        }
        
        // Static initializers run in textual order, so the owner type is set before the registrations read it.
        static Type _thisType = typeof(AJAirconDevice);

        /// <summary>
        /// The owner type comes from the static field above, which must stay declared first.
        /// </summary>
        public static Windows.UI.Xaml.DependencyProperty TemperatureProperty = Windows.UI.Xaml.DependencyProperty.Register("Temperature", typeof(double), _thisType, new Windows.UI.Xaml.PropertyMetadata(default(double)));
        public double Temperature { get { return (double)this.GetValue(TemperatureProperty); } set { this.SetValue(TemperatureProperty, value); } }

        /// <summary>
        /// Holds the default of 1 until the first successful humidity read.
        /// </summary>
        public static Windows.UI.Xaml.DependencyProperty HumidityProperty = Windows.UI.Xaml.DependencyProperty.Register("Humidity", typeof(int), _thisType, new Windows.UI.Xaml.PropertyMetadata(1));
        public int Humidity { get { return (int)this.GetValue(HumidityProperty); } set { this.SetValue(HumidityProperty, value); } }
        
        /// <summary>
        /// The "?" default is replaced by "Unknown" in the constructor.
        /// </summary>
        public static Windows.UI.Xaml.DependencyProperty DeviceNameProperty = Windows.UI.Xaml.DependencyProperty.Register("DeviceName", typeof(string), _thisType, new Windows.UI.Xaml.PropertyMetadata("?"));
        public string DeviceName { get { return this.GetValue(DeviceNameProperty) as String; } set { this.SetValue(DeviceNameProperty, value); } }

        public string DeviceId { get; set; }
        
        
        /// <summary>
        /// Changes made through SetValue, such as a two-way binding, go through the IsActive setter
        /// here, so they also reach the unit.
        /// </summary>
        public static Windows.UI.Xaml.DependencyProperty IsActiveProperty = Windows.UI.Xaml.DependencyProperty.Register("IsActive", typeof(bool), _thisType, new Windows.UI.Xaml.PropertyMetadata(false, new PropertyChangedCallback
            (
                (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    (d as AJAirconDevice).IsActive = (bool)e.NewValue;
                
                }
            )));

        public bool IsActive { 
            get { return (bool)this.GetValue(IsActiveProperty); } 
            set { 
                this.SetValue(IsActiveProperty, value);
                // The returned task is not awaited, so a failed SetActiveAsync never reaches the
                // caller of this setter.
                AirconSetActive(value);
            }
        }

        

        public AJConsumers Consumers;

        /// <summary>
        /// Makes the active-flag read in UpdateProperties happen at most once per instance.
        /// </summary>
        bool initialUpdateDone = false;

        public AJAirconDevice()
        {
            DeviceName = "Unknown";
            DeviceId = "??";
            Consumers = new AJConsumers(this);
            // Each property-changed signal from the conditioner ends up in the handler below.
            Consumers.AirconPropertyChangedReceived += Consumers_AirconPropertyChangedReceived;
            
        }

        /// <summary>
        /// The signal's own arguments are ignored, and the current state is fetched instead.
        /// Assigning IsActive also sends the value back to the unit through the setter.
        /// </summary>
        private async void Consumers_AirconPropertyChangedReceived(AJAirconDevice sender, JEM1427AirConditionerPropertyChangedReceivedEventArgs args)
        {
            JEM1427AirConditionerGetActiveResult iresp = await Consumers.Aircon.GetActiveAsync();

            if (iresp.Status == AllJoynStatus.Ok)
                IsActive = iresp.Active;
        }

        /// <summary>
        /// Passing true reads the active flag only the first time. Later calls with true, and all
        /// calls with false, refresh only temperature and humidity. A sensor with no proxy is
        /// skipped, and a read with a status other than Ok leaves the old value in place.
        /// </summary>
        public async void UpdateProperties(bool bInitialUpdate)
        {
            if (bInitialUpdate )
            {
                if (initialUpdateDone)
                    return;

                // The flag is set before the await, so an overlapping second initial call returns
                // instead of reading again.
                initialUpdateDone = true;
                
                if (Consumers.Aircon != null)
                {
                    JEM1427AirConditionerGetActiveResult iresp = await Consumers.Aircon.GetActiveAsync();

                    if (iresp.Status == AllJoynStatus.Ok)
                        IsActive = iresp.Active;
                }
            }

            if (Consumers.CurrentTemperature != null)
            {
                CurrentTemperatureGetCurrentValueResult vresp = await Consumers.CurrentTemperature.GetCurrentValueAsync();

                if (vresp.Status == AllJoynStatus.Ok)
                    Temperature = vresp.CurrentValue;
            }
            
            if (Consumers.CurrentHumidity != null)
            {
                CurrentHumidityGetCurrentValueResult vresp = await Consumers.CurrentHumidity.GetCurrentValueAsync();

                if (vresp.Status == AllJoynStatus.Ok)
                    Humidity = vresp.CurrentValue;
            }   
        }
        
        /// <summary>
        /// Task.Run moves the AllJoyn call off the calling thread, which is often the UI thread for
        /// a bound setter.
        /// </summary>
        private Task AirconSetActive(bool bActive)
        {
            return Task.Run(async () =>
            {
                await Consumers.Aircon.SetActiveAsync(bActive);
            });
        }
        
        /// <summary>
        /// No code in this class reads or writes this property.
        /// </summary>
        public AJAirconDeviceUI ui { get; set; }
    }
}
