/*
 * Wraps one AllJoyn camera device that also carries a PIR motion sensor, and exposes it to XAML as
 * a dependency object. Once consumers are assigned to Consumers.Camera and Consumers.MotionSensor,
 * their setters hook the bus signals. Motion signals are forwarded through
 * OnMotionSensorEventReceived to the MotionSensorEventReceived event, and camera session losses go
 * to AJConsumers.AJSessionLost. takePictureAsync first asks the camera to capture and then fetches
 * the picture. The JPEG bytes are handed out through CameraDataReceived from a thread-pool task.
 */
using com.example.Camera1;
using com.example.PIRMotionSensor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Windows.Devices.AllJoyn;
using Windows.Devices.Enumeration;
using Windows.Devices.Pwm;
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Imaging;

using static com.example.Camera1.Camera1Consumer;
using static com.example.PIRMotionSensor.PIRMotionSensorSignals;

namespace AllJoynCameraTest
{
    public class AJCameraDevice : DependencyObject
    {
        private static Type _thisType = typeof(AJCameraDevice);
        /// <summary>
        /// DeviceName is a dependency property so that XAML bindings pick up changes; it reads
        /// "Unknown" until it is set.
        /// </summary>
        public static DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string), _thisType, new PropertyMetadata("Unknown"));

#nullable enable
        /// <summary>
        /// Holds the AllJoyn consumer proxies for one device, plus a back-reference to the owner so
        /// that signal handlers can raise the owner's events.
        /// </summary>
        public class AJConsumers
        {
            private Camera1Consumer? _Camera;
            private PIRMotionSensorConsumer? _MotionSensor;
            /// <summary>
            /// Passed as sender to AJSessionLost, and used to forward motion signals to the owner.
            /// </summary>
            private AJCameraDevice ownerDevice;

            public Camera1Consumer? Camera
            {
                get
                {
                    return _Camera;
                }
                set
                {
                    // 信号ハンドラを設定する
                    _Camera = value;
                    // Each assignment adds a handler to the assigned consumer; a session loss that
                    // arrives with null args is not forwarded.
                    _Camera!.SessionLost += (sender, args) =>
                    {
                        if (args != null)
                            AJSessionLost(ownerDevice, args);
                    };
                }
            }
            public PIRMotionSensorConsumer? MotionSensor
            {
                get
                {
                    return _MotionSensor;
                }
                set
                {
                    // 信号ハンドラを設定する
                    _MotionSensor = value;
                    // Every PropertyChangedReceived signal passes its BMoving value to the owner
                    // device, which raises MotionSensorEventReceived.
                    _MotionSensor!.Signals.PropertyChangedReceived += (sender, args) =>
                    {
                        ownerDevice.OnMotionSensorEventReceived(args.BMoving);
                    };
                }
            }
            public delegate void AJSessionLostEventHandler(AJCameraDevice sender, AllJoynSessionLostEventArgs args);
            public event AJSessionLostEventHandler? AJSessionLost;

            public AJConsumers(AJCameraDevice ownerdev)
            {
                ownerDevice = ownerdev;
            }
        }  // end of AJCameraDevice.AJConsumers

#nullable restore
        public delegate void CameraDataReceivedEventHandler(AJCameraDevice sender, IList<byte> jpegData);
        public delegate void MotionSensorEventHandler(AJCameraDevice sender, bool bMoving);

        public AJCameraDevice()
        {
        }
        public AJCameraDevice(string deviceId)
        {
            DeviceId = deviceId;
            // Consumers is created here with both proxies still null; they must be assigned before
            // takePictureAsync or any signal can work.
            Consumers = new AJConsumers(this);
        }
        public string DeviceName { get => GetValue(DeviceNameProperty) as string; set => SetValue(DeviceNameProperty, value); }

        // カメラデータの取り込み
        public event CameraDataReceivedEventHandler? CameraDataReceived;
        protected virtual void OnCameraDataReceived(IList<byte>? jpegData)
        {
            // Null picture data raises no event.
            if (jpegData is not null)
                CameraDataReceived(this, jpegData);
        }

        // モーションセンサからのデータ取り込み
        public event MotionSensorEventHandler MotionSensorEventReceived;
        protected virtual void OnMotionSensorEventReceived(bool bMoving)
        {
            MotionSensorEventReceived(this, bMoving);
        }

        /// <summary>
        /// 静止画像を撮る（非同期I/O）
        /// </summary>
        public Task takePictureAsync()
        {
            // タスクを生成する
            return Task.Run(async () =>
            {
                // Task.Run moves both bus round trips off the caller's thread, so
                // CameraDataReceived fires on a pool thread. The picture is fetched only after the
                // capture reports Ok, and any other status ends the task without an event.
                var result = await Consumers.Camera!.CaptureAsync();
                if (result.Status == AllJoynStatus.Ok)
                {
                    var pictureResult = await Consumers.Camera!.GetPictureAsync();
                    if (pictureResult.Status == AllJoynStatus.Ok)
                        this.OnCameraDataReceived(pictureResult.Data);
                }
            });
        }

        /// <summary>
        /// When this is true, a true motion signal makes MainPage call takePictureAsync.
        /// </summary>
        public bool AutoCaptureEnableOnMotionSensorEvent { get; set; } = false;
        public string DeviceId { get; set; } = default!;
        public AJConsumers Consumers;
        public AJCameraDeviceUI ui { get; set; } = default!;    // UI control instance on this device
    }
}
