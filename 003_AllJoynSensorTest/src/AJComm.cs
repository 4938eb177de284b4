/*
 * Discovers AllJoyn sensor services of five interface types on one bus attachment and groups their
 * consumers by the bus unique name of the peer that hosts them. Each watcher's Added handler takes
 * a shared lock, finds or creates the device entry, and joins a session for that interface if the
 * device has none yet. Motion and water consumers forward property-change signals as
 * AJSensorEventReceived events, and a lost session removes the device. Callers construct the
 * object, subscribe, then call StartWatcher; getSensorDataAll reads every known device under the
 * same lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.AllJoyn;
using Windows.Devices.Gpio;
using com.example.CurrentTemperature;
using com.example.CurrentHumidity;
using com.example.PIRMotionSensor;
using com.example.WaterDetector;
using com.example.Wattmeter;

namespace AllJoynSensorTest
{
    internal class AJComm
    {
        /// <summary>
        /// Static with a count of one, so it acts as a single non-reentrant lock shared by every
        /// AJComm instance. Code already holding it, such as the Added handlers calling
        /// getSensorDeviceByServiceInfo, must not wait on it again.
        /// </summary>
        static SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Keyed by the peer's bus unique name. A peer exposing several sensor interfaces maps to
        /// one AJSensorDevice that holds one consumer per interface.
        /// </summary>
        public Dictionary<string, AJSensorDevice> AJSensors; // デバイスID-デバイス情報のマップ

        /* AllJoynバスアタッチメント */
        private AllJoynBusAttachment busAttachment;

        /* 各センサーオブジェクト用Watcher */
        private CurrentTemperatureWatcher     currentTemperatureWatcher;
        private CurrentHumidityWatcher        currentHumidityWatcher;
        private PIRMotionSensorWatcher        motionSensorWatcher;
        private WaterDetectorWatcher          waterDetectorWatcher;
        private WattmeterWatcher              wattMeterWatcher;


        /* センサーイベント用ハンドラ型の定義 */
        public delegate void AJSensorEventHandler(object sender, AJSensorEvent args);

        /* センサーイベントハンドラ */
        public event AJSensorEventHandler AJSensorEventReceived;

        /* AJSensorEventイベント発火用メソッド */
        protected virtual void OnAJSensorEvent(AJSensorEvent e)
        {
            // With no subscribers nothing happens; otherwise handlers run synchronously on the
            // thread that delivered the AllJoyn signal.
            AJSensorEventReceived?.Invoke(this, e);
      }


        /// <summary>
        /// Only the Added handlers are wired here; no service is reported until StartWatcher starts
        /// the watchers.
        /// </summary>
        public AJComm(AllJoynBusAttachment ajBusAttachment)
        {
            busAttachment = ajBusAttachment;

            AJSensors = new Dictionary<string, AJSensorDevice>();

            currentTemperatureWatcher = new CurrentTemperatureWatcher(busAttachment);
            currentTemperatureWatcher.Added += async (sender, args) =>
            {
                // Serialises creating devices and joining sessions with the other Added handlers,
                // session-loss removal and getSensorDataAll, since the Dictionary is not
                // thread-safe.
                await _semaphore.WaitAsync();
                try
                {
                    // If the same peer has already reported humidity, this returns that existing
                    // device and only the temperature slot is filled here.
                    AJSensorDevice device = await getSensorDeviceByServiceInfo(args);

                    // CurrentTemperatureのインスタンスを生成する
                    CurrentTemperatureJoinSessionResult result;
                    // A repeated Added for an interface already joined is ignored, so a device
                    // never gets two consumers for one interface.
                    if (device.Consumers.CurrentTemperature == null)
                    {
                        result = await CurrentTemperatureConsumer.JoinSessionAsync(args, sender);
                        // On a failed join the slot stays null, so a later Added for the same
                        // service can try again.
                        if(result.Status == AllJoynStatus.Ok)
                        {
                            device.Consumers.CurrentTemperature = result.Consumer;
                        }
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            };

            currentHumidityWatcher = new CurrentHumidityWatcher(busAttachment);
            currentHumidityWatcher.Added += async (sender, args) =>
            {
                await _semaphore.WaitAsync();
                try
                {
                    AJSensorDevice device = await getSensorDeviceByServiceInfo(args);

                    // currentHumidityのインスタンスを生成する
                    CurrentHumidityJoinSessionResult result;
                    if (device.Consumers.CurrentHumidity == null)
                    {
                        result = await CurrentHumidityConsumer.JoinSessionAsync(args, sender);
                        if (result.Status == AllJoynStatus.Ok)
                        {
                            device.Consumers.CurrentHumidity = result.Consumer;
                        }
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            };

            
            motionSensorWatcher = new PIRMotionSensorWatcher(busAttachment);
            motionSensorWatcher.Added += async (sender, args) =>
            {
                await _semaphore.WaitAsync();
                try
                {
                    AJSensorDevice device = await getSensorDeviceByServiceInfo(args);

                    // PIRMotionSensorのインスタンスを生成する
                    PIRMotionSensorJoinSessionResult result;
                    if (device.Consumers.MotionSensor == null)
                    {
                        result = await PIRMotionSensorConsumer.JoinSessionAsync(args, sender);
                        if (result.Status == AllJoynStatus.Ok)
                        {
                            // The signal handler is attached only after a successful join, so a
                            // device whose join failed raises no motion events.
                            device.Consumers.MotionSensor = result.Consumer;

                            // プロパティ変更通知のイベントハンドラを登録する
                            device.Consumers.MotionSensor.Signals.PropertyChangedReceived += MotionSensorSignals_PropertyChangedReceived;
                        }
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            };

            waterDetectorWatcher = new WaterDetectorWatcher(busAttachment);
            waterDetectorWatcher.Added += async (sender, args) =>
            {
                await _semaphore.WaitAsync();
                try
                {
                    AJSensorDevice device = await getSensorDeviceByServiceInfo(args);

                    // WaterDetectorのインスタンスを生成する
                    WaterDetectorJoinSessionResult result;
                    if (device.Consumers.WaterDetector == null)
                    {
                        result = await WaterDetectorConsumer.JoinSessionAsync(args, sender);
                        if (result.Status == AllJoynStatus.Ok)
                        {
                            // Same pattern as motion: water signals reach subscribers only through
                            // this handler.
                            device.Consumers.WaterDetector = result.Consumer;

                            // プロパティ変更通知のイベントハンドラを登録する
                            device.Consumers.WaterDetector.Signals.PropertyChangedReceived += WaterDetectorSignals_PropertyChangedReceived;
                        }
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            };

            wattMeterWatcher = new WattmeterWatcher(busAttachment);
            wattMeterWatcher.Added += async (sender, args) =>
            {
                await _semaphore.WaitAsync();
                try
                {
                  AJSensorDevice device = await getSensorDeviceByServiceInfo(args);

                  // Wattmeterのインスタンスを生成する
                  WattmeterJoinSessionResult result;
                  // The wattmeter consumer, like temperature and humidity, gets no signal handler,
                  // so its values are seen only through polling in getSensorDataAll.
                  if (device.Consumers.WattMeters == null)
                  {
                     result = await WattmeterConsumer.JoinSessionAsync(args, sender);
                     if (result.Status == AllJoynStatus.Ok)
                     {
                        device.Consumers.WattMeters = result.Consumer;
                     }
                  }
               }
               finally
               {
                  _semaphore.Release();
               }
            };
        }


        /* WaterDetectorのセンサーイベント受信用ルーチン */
        private void WaterDetectorSignals_PropertyChangedReceived(WaterDetectorSignals sender, WaterDetectorPropertyChangedReceivedEventArgs args)
        {
            // Signals are matched to devices by the sender's unique name; a signal from a peer not
            // in AJSensors, for example after its session was lost, is dropped.
            if (AJSensors.TryGetValue(args.MessageInfo.SenderUniqueName, out AJSensorDevice device))
            {
                AJSensorEvent ev = new AJSensorEvent();
                ev.EventType    = AJSensorEvent.SensorEventType.WaterSensorDetected;
                ev.Timestamp    = DateTime.Now;
                ev.AJDevice     = device;
                // The event carries the detection flag from the signal, and the timestamp is the
                // local receive time, not a time sent by the device.
                ev.BooleanValue = args.BDetected;

                OnAJSensorEvent(ev);
            }
        }


        /* MotionSensorのセンサーイベント受信用ルーチン */
        private void MotionSensorSignals_PropertyChangedReceived(PIRMotionSensorSignals sender, PIRMotionSensorPropertyChangedReceivedEventArgs args)
        {
            if (AJSensors.TryGetValue(args.MessageInfo.SenderUniqueName, out AJSensorDevice device))
            {
                AJSensorEvent ev = new AJSensorEvent();
                ev.EventType    = AJSensorEvent.SensorEventType.MotionSensorDetected;
                ev.Timestamp    = DateTime.Now;
                ev.AJDevice     = device;
                ev.BooleanValue = args.BMoving;

                OnAJSensorEvent(ev);
            }
        }


        /* ServiceWatcherを起動する */
        public void StartWatcher()
        {
            // Each watcher reports services through the handlers attached in the constructor, so
            // subscribers to AJSensorEventReceived should be in place before this call to catch
            // the first signals.
            currentTemperatureWatcher.Start();
            currentHumidityWatcher.Start();
            motionSensorWatcher.Start();
            waterDetectorWatcher.Start();
            wattMeterWatcher.Start();
        }


        /* サービス情報を基に AJSensorDevice のインスタンスを生成する */
        private async Task<AJSensorDevice> getSensorDeviceByServiceInfo(AllJoynServiceInfo args)
        {
            // Must be called with the lock held, since it reads and adds to AJSensors without
            // taking the lock itself.
            AJSensorDevice device = null;

            // 既に存在済みの場合はそのインスタンスを返す
            if (AJSensors.TryGetValue(args.UniqueName, out device) == false)
            {
                // インスタンスの生成
                device = new AJSensorDevice(args.UniqueName);
                // The device is registered before the About query, so other interfaces of the same
                // peer find it even if that query fails.
                AJSensors.Add(args.UniqueName, device);

                // 切断通知のイベントハンドラを登録する
                device.Consumers.AJSessionLost += Consumers_AJSessionLost;

                try
                {
                    // Any failure here is swallowed and DeviceName keeps whatever value the new
                    // AJSensorDevice had, so discovery of the sensor still succeeds.
                    AllJoynAboutDataView aboutData = await AllJoynAboutDataView.GetDataBySessionPortAsync(args.UniqueName, busAttachment, args.SessionPort);
                    device.DeviceName = aboutData.DeviceName;
                }
                catch(Exception)
                {
                }
            }

            return device;
        }

        /* センサデバイスとのセッションが切れた際の処理 */
        private async void Consumers_AJSessionLost(AJSensorDevice sender, AllJoynSessionLostEventArgs args)
        {
            // Being async void, this handler's exceptions are not returned to the code that raised
            // the event. It waits for the lock, so removal happens only after any running
            // getSensorDataAll or Added handler finishes.
            await _semaphore.WaitAsync();
            try
            {
                // Removes the entry stored under sender.DeviceId; later signals from that peer are
                // dropped, and a new Added creates a fresh device.
                AJSensors.Remove(sender.DeviceId);
            }
            finally
            {
                _semaphore.Release();
            }
        }
   

        /* 接続中の全センサーから情報を取得する */
        public async Task<List<AJSensorData>> getSensorDataAll()
        {
            List<AJSensorData> sensorDataList = new List<AJSensorData>();

            // The lock is held across every awaited read. Devices are queried one after another,
            // and discovery or removal waits until all reads finish.
            await _semaphore.WaitAsync();
            try
            {
                foreach (KeyValuePair<string, AJSensorDevice> device in AJSensors)
                {
                    AJSensorData sensorData = await device.Value.getSensorData();
                    // The timestamp is overwritten with the local time at which each device's read
                    // completed.
                    sensorData.Timestamp = DateTime.Now;

                    sensorDataList.Add(sensorData);
                }
            }
            finally
            {
                _semaphore.Release();
            }

            // With no devices the list is empty, never null.
            return sensorDataList;
        }
    }
}
