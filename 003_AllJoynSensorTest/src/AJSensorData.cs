/*
 * Models an AllJoyn sensor device and one snapshot of its readings. AJSensorDevice keeps one
 * consumer per sensor interface in its nested AJConsumers. getSensorData awaits each consumer that
 * is present and copies successful results into a new AJSensorData. LogString then formats that
 * reading as a timestamped text block. AJConsumers re-raises session losses from the humidity and
 * temperature consumers as AJSessionLost, with the owning device as sender.
 */
using com.example.CurrentHumidity;
using com.example.CurrentTemperature;
using com.example.PIRMotionSensor;
using com.example.Wattmeter;
using com.example.WaterDetector;
using System;
using System.Collections.Generic;
using Windows.Devices.AllJoyn;

namespace AllJoynSensorTest
{
    /// <summary>
    /// A field stays at its default when the device has no consumer for that sensor or the call did
    /// not return AllJoynStatus.Ok.
    /// </summary>
    public class AJSensorData
    {
        public AJSensorData() { }
        public AJSensorData(AJSensorDevice ajDevice) { AJDevice = ajDevice; }
        public AJSensorDevice AJDevice { get; set; }
        public bool MotionDetected { get; set; }
        public bool WaterSensorDetected { get; set; }
        public IList<int> Watts;
        public double Temperature { get; set; }
        public int Humidity { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Builds a first line of "HH:mm:ss name", using "?" when there is no device. The second
        /// line holds temperature and humidity right-aligned to width 3. Motion, water and watt
        /// parts are added only when the device has that consumer.
        /// </summary>
        public string LogString
        {
            get
            {
                string devname = "?";
                string str = "";
                if (AJDevice != null) devname = AJDevice.DeviceName;
                str += string.Format("{0} {1}" + Environment.NewLine, this.Timestamp.ToString("HH:mm:ss"), devname);
                str += string.Format("  {0,3}℃ {1,3}%", Temperature, Humidity);
                if (AJDevice != null && AJDevice.Consumers.MotionSensor != null)
                {
                    str += string.Format("  モーションセンサ:{0}", MotionDetected);
                }
                if (AJDevice != null && AJDevice.Consumers.WaterDetector != null)
                {
                    str += string.Format("  水センサ:{0}", WaterSensorDetected);
                }
                // Watts must also be non-null, since it stays null when no watt reading succeeded.
                if (AJDevice != null && AJDevice.Consumers.WattMeters != null && Watts != null)
                {
                    for (int i = 0; i < Watts.Count; i++)
                    {
                        // A negative reading marks an unconnected meter. For example, Watts {120,
                        // -1} appends "電力計1:  120W" (width 4) and then a not-connected label for
                        // meter 2.
                        if (Watts[i] < 0)
                        {
                            str += string.Format("  電力計{0}: センサ未接続", i + 1);
                        }
                        else
                        {
                            str += string.Format("  電力計{0}: {1,4}W", i + 1, Watts[i]);
                        }
                    }
                }
                return str;
            }
        }
    }

    public class AJSensorDevice
    {
        /// <summary>
        /// The calls run one after another, each awaited before the next starts. Timestamp is not
        /// set here, so the caller must set it.
        /// </summary>
        public async System.Threading.Tasks.Task<AJSensorData> getSensorData()
        {
            AJSensorData res = new AJSensorData();
            res.AJDevice = this;
            if (this.Consumers.CurrentTemperature != null)
            {
                CurrentTemperatureGetCurrentValueResult airTemperature = await this.Consumers.CurrentTemperature.GetCurrentValueAsync();
                // On a non-Ok status Temperature keeps its default of 0, which LogString cannot
                // tell apart from a real 0.
                if (airTemperature.Status == AllJoynStatus.Ok) { res.Temperature = airTemperature.CurrentValue; }
            }
            if (this.Consumers.CurrentHumidity != null)
            {
                CurrentHumidityGetCurrentValueResult humidity = await this.Consumers.CurrentHumidity.GetCurrentValueAsync();
                if (humidity.Status == AllJoynStatus.Ok) { res.Humidity = humidity.CurrentValue; }
            }
            if (this.Consumers.MotionSensor != null)
            {
                PIRMotionSensorGetBMovingResult motionSensorDetected = await this.Consumers.MotionSensor.GetBMovingAsync();
                if (motionSensorDetected.Status == AllJoynStatus.Ok) { res.MotionDetected = motionSensorDetected.BMoving; }
            }
            if (this.Consumers.WaterDetector != null)
            {
                WaterDetectorGetBDetectedResult waterSensorDetected = await this.Consumers.WaterDetector.GetBDetectedAsync();
                if (waterSensorDetected.Status == AllJoynStatus.Ok) { res.WaterSensorDetected = waterSensorDetected.BDetected; }
            }
            if (this.Consumers.WattMeters != null)
            {
                WattmeterGetWattResult watts = await this.Consumers.WattMeters.GetWattAsync();
                // On failure Watts remains null, and LogString then prints no meter entries.
                if ( watts.Status == AllJoynStatus.Ok){ res.Watts = watts.Watt; }
            }
            return res;
         }
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public AJConsumers Consumers;

        public class AJConsumers
        {
            private CurrentHumidityConsumer _CurrentHumidity;
            public CurrentHumidityConsumer CurrentHumidity
            { 
                // Each assignment also subscribes a handler that forwards this consumer's
                // SessionLost to OnAJSessionLost.
                set
                {
                    _CurrentHumidity = value;
                    _CurrentHumidity.SessionLost += (CurrentHumidityConsumer sender, AllJoynSessionLostEventArgs args)
                        => { OnAJSessionLost(args); };
                }
                get { return _CurrentHumidity; }
            }
            private CurrentTemperatureConsumer _CurrentTemperature;
            public CurrentTemperatureConsumer CurrentTemperature
            {
                set
                {
                    _CurrentTemperature = value;
                    _CurrentTemperature.SessionLost += (CurrentTemperatureConsumer sender, AllJoynSessionLostEventArgs args)
                        => { OnAJSessionLost(args); };
                }
                get { return _CurrentTemperature; }
            }
            public PIRMotionSensorConsumer MotionSensor;
            public WaterDetectorConsumer WaterDetector;
            public WattmeterConsumer WattMeters;

            public event AJSessionLostEventHandler AJSessionLost;
            public delegate void AJSessionLostEventHandler(AJSensorDevice sender, AllJoynSessionLostEventArgs args);
            /// <summary>
            /// Passes ownerDevice rather than the consumer as sender, so subscribers learn which
            /// device lost its session. Null args are not forwarded.
            /// </summary>
            protected virtual void OnAJSessionLost(AllJoynSessionLostEventArgs e)
            {
                if (e != null) AJSessionLost(ownerDevice, e);
            }

            /// <summary>
            /// Set only by the constructor and used as the sender of AJSessionLost.
            /// </summary>
            private AJSensorDevice ownerDevice;

            public AJConsumers(AJSensorDevice ownerdev)
            {
                ownerDevice = ownerdev;
            }
            private void CurrentHumidity_SessionLost (CurrentHumidityConsumer sender, AllJoynSessionLostEventArgs args)
            {
                OnAJSessionLost(args);
            }
            private void CurrentTemperature_SessionLost (CurrentTemperatureConsumer sender, AllJoynSessionLostEventArgs args)
            {
                OnAJSessionLost(args);
            }
        }

        /// <summary>
        /// Consumers is created with this device as owner. Its consumer members start null, so
        /// getSensorData skips each one until it is assigned.
        /// </summary>
        public AJSensorDevice(string deviceId)
        {
            DeviceId = deviceId;
            Consumers = new AJConsumers(this);
        }
    }
}
