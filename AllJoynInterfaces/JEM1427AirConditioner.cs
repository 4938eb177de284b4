/*
 * Client side of com.example.JEM1427AirConditioner. After a watcher finds a unit, JoinSessionAsync
 * joins its session and, on success, forwards the session's PropertyChanged signal to the
 * consumer's Signals object. The consumer reads and writes the Active property, and each result
 * carries the AllJoyn status; every task is already complete when it is returned. Signal handlers
 * run on the UI thread when the consumer was made while an app view was running.
 */
using System.Threading.Tasks;
using Windows.Devices.AllJoyn;
using Windows.Foundation;

namespace com.example.JEM1427AirConditioner
{
    public sealed class JEM1427AirConditionerWatcher : ServiceWatcher<JEM1427AirConditionerWatcher>
    {
        public JEM1427AirConditionerWatcher(AllJoynBusAttachment busAttachment) : base(busAttachment, "com.example.JEM1427AirConditioner") { }
    }

    public sealed class JEM1427AirConditionerConsumer : ServiceConsumer<JEM1427AirConditionerConsumer>
    {
        /// <summary>
        /// Exists from construction and is never replaced, so handlers attached to it stay attached
        /// for the consumer's lifetime.
        /// </summary>
        public JEM1427AirConditionerSignals Signals { get; } = new JEM1427AirConditionerSignals();

        public static Task<JEM1427AirConditionerJoinSessionResult> JoinSessionAsync(AllJoynServiceInfo serviceInfo, JEM1427AirConditionerWatcher watcher)
        {
            var consumer = new JEM1427AirConditionerConsumer();
            var status = consumer.Join(serviceInfo, watcher);
            // Subscribing needs a live session, which a failed join does not leave behind.
            if (status == AllJoynStatus.Ok)
                consumer.OnPropertyChanged((info, value) => consumer.Signals.Receive(new JEM1427AirConditionerPropertyChangedReceivedEventArgs { MessageInfo = info }));
            // Consumer is null unless the join returned Ok.
            return Task.FromResult(new JEM1427AirConditionerJoinSessionResult { Status = status, Consumer = status == AllJoynStatus.Ok ? consumer : null });
        }

        public Task<JEM1427AirConditionerGetActiveResult> GetActiveAsync()
        {
            var status = Session.GetProperty("Active", out bool value);
            return Task.FromResult(new JEM1427AirConditionerGetActiveResult { Status = status, Active = value });
        }

        /// <summary>
        /// Only the status comes back; Active is not read again, so a caller that wants to confirm
        /// the change calls GetActiveAsync.
        /// </summary>
        public Task<JEM1427AirConditionerSetActiveResult> SetActiveAsync(bool value) =>
            Task.FromResult(new JEM1427AirConditionerSetActiveResult { Status = Session.SetProperty("Active", value) });
    }

    public sealed class JEM1427AirConditionerSignals
    {
        public event TypedEventHandler<JEM1427AirConditionerSignals, JEM1427AirConditionerPropertyChangedReceivedEventArgs> PropertyChangedReceived;
        internal void Receive(JEM1427AirConditionerPropertyChangedReceivedEventArgs args) => PropertyChangedReceived?.Invoke(this, args);
    }

    /// <summary>
    /// Only the sender is passed on and the changed value is dropped, so a handler calls
    /// GetActiveAsync to learn the new state.
    /// </summary>
    public sealed class JEM1427AirConditionerPropertyChangedReceivedEventArgs
    {
        public AllJoynMessageInfo MessageInfo { get; internal set; }
    }

    public sealed class JEM1427AirConditionerJoinSessionResult
    {
        public int Status { get; internal set; }
        public JEM1427AirConditionerConsumer Consumer { get; internal set; }
    }

    public sealed class JEM1427AirConditionerGetActiveResult
    {
        public int Status { get; internal set; }
        public bool Active { get; internal set; }
    }

    public sealed class JEM1427AirConditionerSetActiveResult
    {
        public int Status { get; internal set; }
    }
}
