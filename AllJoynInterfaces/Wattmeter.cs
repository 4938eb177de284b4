/*
 * Gives a program typed access to a device's com.example.Wattmeter service: WattmeterWatcher hands
 * that interface name to its ServiceWatcher base, and JoinSessionAsync uses such a watcher to join
 * one service and build a consumer, whose GetWattAsync reads the Watt property as a list of
 * integers. Both methods do their work before returning and hand back an already completed task
 * that holds the status.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.AllJoyn;

namespace com.example.Wattmeter
{
    public sealed class WattmeterWatcher : ServiceWatcher<WattmeterWatcher>
    {
        public WattmeterWatcher(AllJoynBusAttachment busAttachment) : base(busAttachment, "com.example.Wattmeter") { }
    }

    public sealed class WattmeterConsumer : ServiceConsumer<WattmeterConsumer>
    {
        public static Task<WattmeterJoinSessionResult> JoinSessionAsync(AllJoynServiceInfo serviceInfo, WattmeterWatcher watcher)
        {
            var consumer = new WattmeterConsumer();
            var status = consumer.Join(serviceInfo, watcher);
            // A failed join gives Consumer null, so callers check Status before using it.
            return Task.FromResult(new WattmeterJoinSessionResult { Status = status, Consumer = status == AllJoynStatus.Ok ? consumer : null });
        }

        public Task<WattmeterGetWattResult> GetWattAsync()
        {
            var status = Session.GetProperty("Watt", out List<int> value);
            return Task.FromResult(new WattmeterGetWattResult { Status = status, Watt = value });
        }
    }

    public sealed class WattmeterJoinSessionResult
    {
        public int Status { get; internal set; }
        public WattmeterConsumer Consumer { get; internal set; }
    }

    public sealed class WattmeterGetWattResult
    {
        public int Status { get; internal set; }
        public IList<int> Watt { get; internal set; }
    }
}
