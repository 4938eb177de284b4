/*
 * Discovers AllJoyn camera and PIR motion-sensor services on one bus attachment and groups them by
 * the producer's bus unique name into AJCameraDevice objects. When a watcher reports a service,
 * its handler looks up or creates the device, then joins a session and stores the consumer on it.
 * Each device's events are re-raised from this class, and a UI wrapper per device is kept in
 * CamerasUI. A lost session removes the device from both collections. All handlers share one
 * semaphore, so lookups, joins and collection changes run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.AllJoyn;
using Windows.Data.Json;
using Windows.Foundation;
using System.Threading;
using System.Collections.ObjectModel;

namespace AllJoynCameraTest
{
    class AJComm
    {
        /// <summary>
        /// Keyed by the service's bus UniqueName, so a camera and a motion sensor announced by the
        /// same producer share one entry.
        /// </summary>
        public Dictionary<String, AJCameraDevice> Cameras;
        private AllJoynBusAttachment busAttachment;
        // AJ Generic
        private com.example.PIRMotionSensor.PIRMotionSensorWatcher motionSensorWatcher;

        // AJ Camera
        private com.example.Camera1.Camera1Watcher cameraWatcher;

        public delegate void CameraDataReceivedEventHandler(AJCameraDevice sender, IList<Byte> jpegData);
        public event CameraDataReceivedEventHandler CameraDataReceived;

        public delegate void MotionSensorEventHandler(AJCameraDevice sender, Boolean bMoving);
        public event MotionSensorEventHandler MotionSensorEventReceived;

        /// <summary>
        /// Watchers are created and subscribed here but only start discovering in StartWatcher, so
        /// the handlers are attached before any Added event can fire.
        /// </summary>
        public AJComm(AllJoynBusAttachment ajBusAttachment)
        {
            busAttachment = ajBusAttachment;
            Cameras = new Dictionary<string, AJCameraDevice>();
            this.CamerasUI = new ObservableCollection<AJCameraDeviceUI>();

            // AJ Generic
            motionSensorWatcher = new com.example.PIRMotionSensor.PIRMotionSensorWatcher(busAttachment);
            motionSensorWatcher.Added += MotionSensorWatcher_Added;

            // AJ Camera
            this.cameraWatcher = new com.example.Camera1.Camera1Watcher(busAttachment);
            this.cameraWatcher.Added += CameraWatcher_Added;
        }

        private async void CameraWatcher_Added(com.example.Camera1.Camera1Watcher sender, AllJoynServiceInfo args)
        {
            // Holding the semaphore across the awaits keeps two announcements for the same name
            // from both creating a device or both joining a session.
            await _semaphore.WaitAsync();
            try
            {
                AJCameraDevice dev = await this.getCameraDeviceByServiceInfo(args, true);
                // A session is joined only while the device has no camera consumer, so a repeated
                // announcement does not open a second one.
                if(dev.Consumers.Camera == null)
                {
                    com.example.Camera1.Camera1JoinSessionResult res = await com.example.Camera1.Camera1Consumer.JoinSessionAsync(args, sender);

                    if (res.Status == AllJoynStatus.Ok)
                    {
                        dev.Consumers.Camera = res.Consumer;
                    }
                }
            }
            finally { _semaphore.Release(); }
        }

        private async void MotionSensorWatcher_Added(com.example.PIRMotionSensor.PIRMotionSensorWatcher sender, AllJoynServiceInfo args)
        {
            await _semaphore.WaitAsync();
            try
            {
                // bCreate is false here, so a motion sensor whose producer has no camera entry yet
                // gets null and is not joined.
                AJCameraDevice dev = await this.getCameraDeviceByServiceInfo(args, false);
                if(dev != null)
                {
                    if(dev.Consumers.MotionSensor == null)
                    {
                        com.example.PIRMotionSensor.PIRMotionSensorJoinSessionResult res = await com.example.PIRMotionSensor.PIRMotionSensorConsumer.JoinSessionAsync(args, sender);

                        if (res.Status == AllJoynStatus.Ok)
                        {
                            dev.Consumers.MotionSensor = res.Consumer;
                        }
                    }
                }
            }
            finally { _semaphore.Release(); }
        }

        public ObservableCollection<AJCameraDeviceUI> CamerasUI { get; set; }

        public void StartWatcher()
        {
            // AJ Generic
            motionSensorWatcher.Start();

            // AJ Camera watcher
            this.cameraWatcher.Start();
        }

        private async Task<AJCameraDevice> getCameraDeviceByServiceInfo(AllJoynServiceInfo args, Boolean bCreate)
        {
            AJCameraDevice Device = null;

            // Check
            if (!this.Cameras.TryGetValue(args.UniqueName, out Device) & bCreate)
            {
                Device = new AJCameraDevice(args.UniqueName);
                this.Cameras.Add(args.UniqueName, Device);
                Device.Consumers.AJSessionLost += Consumers_AJSessionLost;
                // Per-device events are forwarded through this object, so listeners subscribe once
                // here rather than to every device.
                Device.CameraDataReceived += delegate (AJCameraDevice sender, IList<Byte> jpegData)
                {
                    this.CameraDataReceived.Invoke(sender, jpegData);
                };

                Device.MotionSensorEventReceived += delegate (AJCameraDevice sender, Boolean bMoving)
                {
                    this.MotionSensorEventReceived.Invoke(sender, bMoving);
                };

                // UI
                AJCameraDeviceUI newDeviceUI = new AJCameraDeviceUI(Device);
                // The device keeps its UI wrapper so that a lost session can remove the matching
                // item from CamerasUI.
                Device.ui = newDeviceUI;
                this.CamerasUI.Add(newDeviceUI);
            }

            if (Device != null)
            { 
                AllJoynAboutDataView ajb = null;
                try
                {
                    // About data is fetched on every call, refreshing DeviceName; any failure is
                    // swallowed and the previous name stays.
                    ajb = await AllJoynAboutDataView.GetDataBySessionPortAsync(args.UniqueName, busAttachment, args.SessionPort);
                    Device.DeviceName = ajb.DeviceName;
                }
                catch (Exception)
                {
                }
            }
            return Device;
        }

        /// <summary>
        /// Static, so every AJComm instance shares it; an initial and maximum count of 1 lets only
        /// one holder in at a time.
        /// </summary>
        private static SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        private async void Consumers_AJSessionLost(AJCameraDevice sender, AllJoynSessionLostEventArgs args)
        {
            await _semaphore.WaitAsync();
            try
            {
                // Runs under the same lock as the Added handlers; a later announcement for this
                // name builds a fresh device and joins again.
                Cameras.Remove(sender.DeviceId);
                CamerasUI.Remove(sender.ui);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
