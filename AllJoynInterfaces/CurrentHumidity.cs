/*
 * Client side of com.example.CurrentHumidity. The watcher finds producers, JoinSessionAsync joins
 * one, and the consumer reads that producer's CurrentValue property as an int. Each result carries
 * the AllJoyn status with the value, and every task is already complete when it is returned.
 */
using System.Threading.Tasks;
using Windows.Devices.AllJoyn;

namespace com.example.CurrentHumidity
{
    public sealed class CurrentHumidityWatcher : ServiceWatcher<CurrentHumidityWatcher>
    {
        public CurrentHumidityWatcher(AllJoynBusAttachment busAttachment) : base(busAttachment, "com.example.CurrentHumidity") { }
    }

    public sealed class CurrentHumidityConsumer : ServiceConsumer<CurrentHumidityConsumer>
    {
        public static Task<CurrentHumidityJoinSessionResult> JoinSessionAsync(AllJoynServiceInfo serviceInfo, CurrentHumidityWatcher watcher)
        {
            var consumer = new CurrentHumidityConsumer();
            var status = consumer.Join(serviceInfo, watcher);
            // A failed join still yields a result, holding the status and a null Consumer.
            return Task.FromResult(new CurrentHumidityJoinSessionResult { Status = status, Consumer = status == AllJoynStatus.Ok ? consumer : null });
        }

        public Task<CurrentHumidityGetCurrentValueResult> GetCurrentValueAsync()
        {
            // Needs a consumer from a successful join, since only that one has a session.
            var status = Session.GetProperty("CurrentValue", out int value);
            // CurrentValue is set whatever the status, so read it only when Status is Ok.
            return Task.FromResult(new CurrentHumidityGetCurrentValueResult { Status = status, CurrentValue = value });
        }
    }

    public sealed class CurrentHumidityJoinSessionResult
    {
        public int Status { get; internal set; }
        public CurrentHumidityConsumer Consumer { get; internal set; }
    }

    public sealed class CurrentHumidityGetCurrentValueResult
    {
        public int Status { get; internal set; }
        public int CurrentValue { get; internal set; }
    }
}
