/*
 * Client side of com.example.CurrentTemperature. The watcher finds producers, JoinSessionAsync
 * joins one, and the consumer reads that producer's CurrentValue property as a double. Each result
 * carries the AllJoyn status with the value, and every task is already complete when it is
 * returned.
 */
using System.Threading.Tasks;
using Windows.Devices.AllJoyn;

namespace com.example.CurrentTemperature
{
    public sealed class CurrentTemperatureWatcher : ServiceWatcher<CurrentTemperatureWatcher>
    {
        public CurrentTemperatureWatcher(AllJoynBusAttachment busAttachment) : base(busAttachment, "com.example.CurrentTemperature") { }
    }

    public sealed class CurrentTemperatureConsumer : ServiceConsumer<CurrentTemperatureConsumer>
    {
        public static Task<CurrentTemperatureJoinSessionResult> JoinSessionAsync(AllJoynServiceInfo serviceInfo, CurrentTemperatureWatcher watcher)
        {
            var consumer = new CurrentTemperatureConsumer();
            var status = consumer.Join(serviceInfo, watcher);
            // A failed join still yields a result, holding the status and a null Consumer.
            return Task.FromResult(new CurrentTemperatureJoinSessionResult { Status = status, Consumer = status == AllJoynStatus.Ok ? consumer : null });
        }

        public Task<CurrentTemperatureGetCurrentValueResult> GetCurrentValueAsync()
        {
            // Read as a double, unlike humidity's int, so a reading such as 23.5 comes through
            // unrounded.
            var status = Session.GetProperty("CurrentValue", out double value);
            // CurrentValue is set whatever the status, so read it only when Status is Ok.
            return Task.FromResult(new CurrentTemperatureGetCurrentValueResult { Status = status, CurrentValue = value });
        }
    }

    public sealed class CurrentTemperatureJoinSessionResult
    {
        public int Status { get; internal set; }
        public CurrentTemperatureConsumer Consumer { get; internal set; }
    }

    public sealed class CurrentTemperatureGetCurrentValueResult
    {
        public int Status { get; internal set; }
        public double CurrentValue { get; internal set; }
    }
}
