/*
 * Client side of com.example.WaterDetector. A watcher finds detectors, JoinSessionAsync joins one
 * and, on success, forwards each PropertyChanged signal to Signals along with its new value.
 * GetBDetectedAsync reads the same property on demand, and every task is already complete when it
 * is returned. Signal handlers run on the UI thread when the consumer was made while an app view
 * was running.
 */
using System.Threading.Tasks;
using Windows.Devices.AllJoyn;
using Windows.Foundation;

namespace com.example.WaterDetector
{
    public sealed class WaterDetectorWatcher : ServiceWatcher<WaterDetectorWatcher>
    {
        public WaterDetectorWatcher(AllJoynBusAttachment busAttachment) : base(busAttachment, "com.example.WaterDetector") { }
    }

    public sealed class WaterDetectorConsumer : ServiceConsumer<WaterDetectorConsumer>
    {
        public WaterDetectorSignals Signals { get; } = new WaterDetectorSignals();

        public static Task<WaterDetectorJoinSessionResult> JoinSessionAsync(AllJoynServiceInfo serviceInfo, WaterDetectorWatcher watcher)
        {
            var consumer = new WaterDetectorConsumer();
            var status = consumer.Join(serviceInfo, watcher);
            // Subscribed only on Ok, since a failed join leaves no session; the signalled JsonNode
            // is cast to bool, so the producer has to send a JSON boolean.
            if (status == AllJoynStatus.Ok)
                consumer.OnPropertyChanged((info, value) => consumer.Signals.Receive(new WaterDetectorPropertyChangedReceivedEventArgs { MessageInfo = info, BDetected = (bool)value }));
            // Consumer is null unless the join returned Ok.
            return Task.FromResult(new WaterDetectorJoinSessionResult { Status = status, Consumer = status == AllJoynStatus.Ok ? consumer : null });
        }

        public Task<WaterDetectorGetBDetectedResult> GetBDetectedAsync()
        {
            // The property name on the bus starts with a lowercase b, unlike the C# name
            // BDetected.
            var status = Session.GetProperty("bDetected", out bool value);
            return Task.FromResult(new WaterDetectorGetBDetectedResult { Status = status, BDetected = value });
        }
    }

    public sealed class WaterDetectorSignals
    {
        public event TypedEventHandler<WaterDetectorSignals, WaterDetectorPropertyChangedReceivedEventArgs> PropertyChangedReceived;
        internal void Receive(WaterDetectorPropertyChangedReceivedEventArgs args) => PropertyChangedReceived?.Invoke(this, args);
    }

    public sealed class WaterDetectorPropertyChangedReceivedEventArgs
    {
        public AllJoynMessageInfo MessageInfo { get; internal set; }
        /// <summary>
        /// Carries the new value taken from the signal, so a handler needs no extra
        /// GetBDetectedAsync call.
        /// </summary>
        public bool BDetected { get; internal set; }
    }

    public sealed class WaterDetectorJoinSessionResult
    {
        public int Status { get; internal set; }
        public WaterDetectorConsumer Consumer { get; internal set; }
    }

    public sealed class WaterDetectorGetBDetectedResult
    {
        public int Status { get; internal set; }
        /// <summary>
        /// Set whatever the status, so it is read only when Status is Ok.
        /// </summary>
        public bool BDetected { get; internal set; }
    }
}
