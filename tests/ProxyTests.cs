/*
 * Drives the com.example watchers and consumers directly against a devices file, with no app
 * running. The constructor names a temporary file for each test in ALLJOYN_DEVICES, and Dispose
 * deletes it. xUnit builds a new instance for each test, and the run is not parallel, so no test
 * sees another's devices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using com.example;
using com.example.Camera1;
using com.example.CurrentTemperature;
using com.example.JEM1427AirConditioner;
using Windows.Devices.AllJoyn;
using Xunit;
using static Json;

/// <summary>
/// The com.example proxies on the stand-in network, with no app running.
/// </summary>
public class ProxyTests : IDisposable
{
    private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

    public ProxyTests() => Environment.SetEnvironmentVariable("ALLJOYN_DEVICES", path);

    public void Dispose() => File.Delete(path);

    /// <summary>
    /// Expects the watcher to raise Added during Start for the one device in the file; no device,
    /// or more than one, fails Assert.Single.
    /// </summary>
    private static AllJoynServiceInfo Find<TWatcher>(TWatcher watcher) where TWatcher : ServiceWatcher<TWatcher>
    {
        var found = new List<AllJoynServiceInfo>();
        watcher.Added += (sender, info) => found.Add(info);
        watcher.Start();
        return Assert.Single(found);
    }

    [Fact]
    public async Task A_joined_consumer_reads_the_value_in_the_file()
    {
        File.WriteAllText(path, Devices(Device(":t.1", "Hall", Service("CurrentTemperature", "\"CurrentValue\":21.5"))));
        var watcher = new CurrentTemperatureWatcher(new AllJoynBusAttachment());

        var join = await CurrentTemperatureConsumer.JoinSessionAsync(Find(watcher), watcher);
        var read = await join.Consumer.GetCurrentValueAsync();

        Assert.Equal((AllJoynStatus.Ok, AllJoynStatus.Ok, 21.5), (join.Status, read.Status, read.CurrentValue));
    }

    [Fact]
    public async Task A_set_that_changes_the_unit_brings_its_PropertyChanged_signal()
    {
        File.WriteAllText(path, Devices(Device(":ac.1", "Aircon", Service("JEM1427AirConditioner", "\"Active\":false"))));
        var watcher = new JEM1427AirConditionerWatcher(new AllJoynBusAttachment());
        var info = Find(watcher);
        // Two sessions are joined on the same unit, so the listener's signal comes from the
        // setter's change and not from a call of its own.
        var setter = (await JEM1427AirConditionerConsumer.JoinSessionAsync(info, watcher)).Consumer;
        var listener = (await JEM1427AirConditionerConsumer.JoinSessionAsync(info, watcher)).Consumer;
        var senders = new List<string>();
        listener.Signals.PropertyChangedReceived += (sender, args) => senders.Add(args.MessageInfo.SenderUniqueName);

        Assert.Equal(AllJoynStatus.Ok, (await setter.SetActiveAsync(true)).Status);
        // Setting Active to true a second time changes nothing, so it must bring no second signal;
        // the signal's sender is the device's unique name.
        await setter.SetActiveAsync(true);

        Assert.Equal(new[] { ":ac.1" }, senders);
        Assert.True((await listener.GetActiveAsync()).Active);
    }

    [Fact]
    public async Task A_device_removed_from_the_file_loses_its_session_and_its_calls_fail()
    {
        File.WriteAllText(path, Devices(Device(":cam.1", "Door", $$"""{"interface":"com.example.Camera1","picture":"{{Picture()}}"}""")));
        var watcher = new Camera1Watcher(new AllJoynBusAttachment());
        var camera = (await Camera1Consumer.JoinSessionAsync(Find(watcher), watcher)).Consumer;
        var lost = new ManualResetEventSlim();
        camera.SessionLost += (sender, args) => lost.Set();
        Assert.Equal(AllJoynStatus.Ok, (await camera.CaptureAsync()).Status);

        // Rewriting the file with no devices removes the camera; the test then expects SessionLost
        // within 5 seconds, and non-Ok statuses rather than exceptions from later calls.
        File.WriteAllText(path, Devices());

        Assert.True(lost.Wait(5000));
        Assert.NotEqual(AllJoynStatus.Ok, (await camera.CaptureAsync()).Status);
        Assert.NotEqual(AllJoynStatus.Ok, (await camera.GetPictureAsync()).Status);
    }
}
