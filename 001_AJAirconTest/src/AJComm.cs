/*
 * Tracks air-conditioner units on an AllJoyn bus by watching for three service kinds and joining a
 * session with each one a unit announces, grouping them under the announcing service's unique
 * name. The constructor attaches one handler per watcher, and StartWatcher begins discovery. Every
 * handler and the session-lost cleanup run under one static lock, so the device dictionary, its UI
 * list and the pending queue change one at a time. Only an air-conditioner announcement creates a
 * unit entry; humidity or temperature announcements that arrive earlier are queued and replayed
 * afterward. Once all three consumers have joined, the unit's properties are refreshed.
 */
using com.example.JEM1427AirConditioner;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.AllJoyn;

namespace AJAirconTest
{
    public class AJComm
    {
        private com.example.CurrentHumidity.CurrentHumidityWatcher currentHumidityWatcher;
        private com.example.CurrentTemperature.CurrentTemperatureWatcher currentTemperatureWatcher;

        /// <summary>
        /// Keyed by the announcing service's unique name, so all three services from one unit share
        /// a single entry.
        /// </summary>
        public Dictionary<string, AJAirconDevice> AJAircons { get; private set; }

        /// <summary>
        /// Holds one UI wrapper per dictionary entry. Creation and session loss each add or remove
        /// both together.
        /// </summary>
        public ObservableCollection<AJAirconDeviceUI> AJAirconsUI { get; set; }

        public AllJoynBusAttachment busAttachment { get; private set; }

        public JEM1427AirConditionerWatcher JEMA1427AirconWatcher { get; private set; }

        /// <summary>
        /// Handlers are attached here, before StartWatcher starts the watchers, so announcements
        /// have a handler once discovery begins.
        /// </summary>
        public AJComm(AllJoynBusAttachment ajBusAttachment)
        {
            busAttachment = ajBusAttachment;
            AJAircons = new Dictionary<string, AJAirconDevice>();
            AJAirconsUI = new ObservableCollection<AJAirconDeviceUI>();

            currentTemperatureWatcher = new com.example.CurrentTemperature.CurrentTemperatureWatcher(busAttachment);
            currentTemperatureWatcher.Added += CurrentTemperatureWatcher_Added;

            currentHumidityWatcher = new com.example.CurrentHumidity.CurrentHumidityWatcher(busAttachment);
            currentHumidityWatcher.Added += CurrentHumidityWatcher_Added;

            JEMA1427AirconWatcher = new JEM1427AirConditionerWatcher(busAttachment);
            JEMA1427AirconWatcher.Added += JEMA1427AirconWatcher_Added;
        }

        /// <summary>
        /// Returns the existing entry for the service's unique name. Only when bCreate is true does
        /// it build, register and name a new entry; otherwise the result may be null. Callers
        /// already hold the lock, so the lookup and the add cannot interleave.
        /// </summary>
        private async Task<AJAirconDevice> getDeviceByServiceInfo(AllJoynServiceInfo args, bool bCreate)
        {
            AJAirconDevice dev = null;

            // Only the air-conditioner handler passes bCreate true, so it alone creates entries. A
            // humidity or temperature service seen before its unit has an entry gets null here; its
            // handler keeps it in servicesBeforeAircon until the entry is made.
            if ((!(AJAircons.TryGetValue(args.UniqueName, out dev)) && bCreate))
            {
                dev = new AJAirconDevice();
                dev.DeviceId = args.UniqueName;
                // Add cannot throw on a duplicate key here, because TryGetValue has just found no
                // entry for this name under the lock.
                AJAircons.Add(args.UniqueName, dev);
                var ui = new AJAirconDeviceUI(dev);
                AJAirconsUI.Add(ui);
                dev.ui = ui;
                try
                {
                    // The entry and its UI wrapper are registered before this await. If fetching
                    // the About data fails, the exception is swallowed, DeviceName keeps its
                    // default, and the entry stays.
                    AllJoynAboutDataView data = await AllJoynAboutDataView.GetDataBySessionPortAsync(args.UniqueName, this.busAttachment, args.SessionPort);
                    dev.DeviceName = data.DeviceName;
                }
                catch (Exception e)
                {
                }
            }
            return dev;
        }
        /// <summary>
        /// The lock is static, so it is shared by every AJComm instance. With a count of 1, only
        /// one handler body runs at a time.
        /// </summary>
        private static SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Humidity and temperature services announced before their unit's air-conditioner service,
        /// by unique name; the air-conditioner handler hands them on once the unit's entry exists.
        /// </summary>
        private List<KeyValuePair<string, Action>> servicesBeforeAircon = new List<KeyValuePair<string, Action>>();

        private async void JEMA1427AirconWatcher_Added(JEM1427AirConditionerWatcher sender, AllJoynServiceInfo args)
        {
            await _semaphore.WaitAsync();
            try
            {
                AJAirconDevice dev = await getDeviceByServiceInfo(args, true);
                // Each kept handler waits for the lock, so it runs once this one has finished.
                foreach (var service in servicesBeforeAircon.FindAll(s => s.Key == args.UniqueName))
                {
                    // FindAll returns a new list, so removing items from the original list inside
                    // this loop does not disturb the enumeration.
                    servicesBeforeAircon.Remove(service);
                    service.Value();
                }
                // Because bCreate was true, dev is never null here. The check skips a second join
                // when the same unit is announced again.
                if (dev.Consumers.Aircon == null)
                {
                    var result = await JEM1427AirConditionerConsumer.JoinSessionAsync(args, sender);
                    if (result.Status == AllJoynStatus.Ok)
                    {
                        dev.Consumers.Aircon = result.Consumer;
                        // The session-lost handler is attached only once the air-conditioner
                        // session has joined.
                        dev.Consumers.AJSessionLost += Consumers_AJSessionLost;
                        CheckAllConsumersReady(dev);
                    }
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Each handler calls this after its own join, so whichever of the three consumers joins
        /// last triggers the refresh. For example, if humidity, then temperature, then air
        /// conditioner join, only the final call passes the check.
        /// </summary>
        private async void CheckAllConsumersReady(AJAirconDevice dev)
        {
            if ((dev.Consumers.Aircon != null)
                && (dev.Consumers.CurrentHumidity != null)
                && (dev.Consumers.CurrentTemperature != null))
            {
                dev.UpdateProperties(true);
            }
        }

        /// <summary>
        /// Removes the unit from both collections under the lock, so a later air-conditioner
        /// announcement with the same unique name builds a fresh entry.
        /// </summary>
        private async void Consumers_AJSessionLost(AJAirconDevice sender, AllJoynSessionLostEventArgs args)
        {
            await _semaphore.WaitAsync();
            try
            {
                AJAirconsUI.Remove(sender.ui);
                AJAircons.Remove(sender.DeviceId);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async void CurrentHumidityWatcher_Added(com.example.CurrentHumidity.CurrentHumidityWatcher sender, AllJoynServiceInfo args)
        {
            await _semaphore.WaitAsync();
            try
            {
                AJAirconDevice dev = await getDeviceByServiceInfo(args, false);
                // A null entry means no air-conditioner entry exists yet: the service is kept until
                // it does. A unit whose humidity consumer is already joined is skipped.
                if (dev == null)
                    servicesBeforeAircon.Add(new KeyValuePair<string, Action>(args.UniqueName, () => CurrentHumidityWatcher_Added(sender, args)));
                if ((dev != null) && dev.Consumers.CurrentHumidity == null)
                {
                    // On a status other than Ok, the consumer stays null and nothing is queued, so
                    // this service instance is not joined.
                    var result = await com.example.CurrentHumidity.CurrentHumidityConsumer.JoinSessionAsync(args, sender);
                    if (result.Status == AllJoynStatus.Ok)
                    {
                        dev.Consumers.CurrentHumidity = result.Consumer;
                        CheckAllConsumersReady(dev);
                    }
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async void CurrentTemperatureWatcher_Added(com.example.CurrentTemperature.CurrentTemperatureWatcher sender, AllJoynServiceInfo args)
        {
            await _semaphore.WaitAsync();
            try
            {
                // Example: temperature ":1.5" arrives first, gets null and is queued. When the
                // air-conditioner service ":1.5" arrives, it creates the entry and replays the
                // queued call. That call runs after the lock is released, finds the entry and
                // joins.
                AJAirconDevice dev = await getDeviceByServiceInfo(args, false);
                // Same rule as the humidity handler: it waits for an existing entry and does not join
                // twice.
                if (dev == null)
                    servicesBeforeAircon.Add(new KeyValuePair<string, Action>(args.UniqueName, () => CurrentTemperatureWatcher_Added(sender, args)));
                if ((dev != null) && dev.Consumers.CurrentTemperature == null)
                {
                    var result = await com.example.CurrentTemperature.CurrentTemperatureConsumer.JoinSessionAsync(args, sender);
                    if (result.Status == AllJoynStatus.Ok)
                    {
                        dev.Consumers.CurrentTemperature = result.Consumer;
                        CheckAllConsumersReady(dev);
                    }
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Starting order does not fix the order in which announcements arrive. The queue in
        /// servicesBeforeAircon covers a humidity or temperature service that is seen first.
        /// </summary>
        public void StartWatcher()
        {
            JEMA1427AirconWatcher.Start();
            currentHumidityWatcher.Start();
            currentTemperatureWatcher.Start();
        }
    }
}
