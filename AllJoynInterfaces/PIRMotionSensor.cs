/*
 * Client side of com.example.PIRMotionSensor. A watcher finds sensors, JoinSessionAsync joins one
 * and, on success, forwards each PropertyChanged signal to Signals along with its new value.
 * GetBMovingAsync reads the same property on demand, and every task is already complete when it is
 * returned. Signal handlers run on the UI thread when the consumer was made while an app view was
 * running.
 */
using System.Threading.Tasks;
using Windows.Devices.AllJoyn;
using Windows.Foundation;

namespace com.example.PIRMotionSensor
{
    public sealed class PIRMotionSensorWatcher : ServiceWatcher<PIRMotionSensorWatcher>
    {
        public PIRMotionSensorWatcher(AllJoynBusAttachment busAttachment) : base(busAttachment, "com.example.PIRMotionSensor") { }
    }

    public sealed class PIRMotionSensorConsumer : ServiceConsumer<PIRMotionSensorConsumer>
    {
        public PIRMotionSensorSignals Signals { get; } = new PIRMotionSensorSignals();

        public static Task<PIRMotionSensorJoinSessionResult> JoinSessionAsync(AllJoynServiceInfo serviceInfo, PIRMotionSensorWatcher watcher)
        {
            var consumer = new PIRMotionSensorConsumer();
            var status = consumer.Join(serviceInfo, watcher);
            // Subscribed only on Ok, since a failed join leaves no session; the signalled JsonNode
            // is cast to bool, so the producer has to send a JSON boolean.
            if (status == AllJoynStatus.Ok)
                consumer.OnPropertyChanged((info, value) => consumer.Signals.Receive(new PIRMotionSensorPropertyChangedReceivedEventArgs { MessageInfo = info, BMoving = (bool)value }));
            // Consumer is null unless the join returned Ok.
            return Task.FromResult(new PIRMotionSensorJoinSessionResult { Status = status, Consumer = status == AllJoynStatus.Ok ? consumer : null });
        }

        public Task<PIRMotionSensorGetBMovingResult> GetBMovingAsync()
        {
            // The property name on the bus starts with a lowercase b, unlike the C# name BMoving.
            var status = Session.GetProperty("bMoving", out bool value);
            return Task.FromResult(new PIRMotionSensorGetBMovingResult { Status = status, BMoving = value });
        }
    }

    public sealed class PIRMotionSensorSignals
    {
        public event TypedEventHandler<PIRMotionSensorSignals, PIRMotionSensorPropertyChangedReceivedEventArgs> PropertyChangedReceived;
        internal void Receive(PIRMotionSensorPropertyChangedReceivedEventArgs args) => PropertyChangedReceived?.Invoke(this, args);
    }

    public sealed class PIRMotionSensorPropertyChangedReceivedEventArgs
    {
        public AllJoynMessageInfo MessageInfo { get; internal set; }
        /// <summary>
        /// Carries the new value taken from the signal, so a handler needs no extra GetBMovingAsync
        /// call.
        /// </summary>
        public bool BMoving { get; internal set; }
    }

    public sealed class PIRMotionSensorJoinSessionResult
    {
        public int Status { get; internal set; }
        public PIRMotionSensorConsumer Consumer { get; internal set; }
    }

    public sealed class PIRMotionSensorGetBMovingResult
    {
        public int Status { get; internal set; }
        /// <summary>
        /// Set whatever the status, so it is read only when Status is Ok.
        /// </summary>
        public bool BMoving { get; internal set; }
    }
}
