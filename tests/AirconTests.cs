/*
 * Runs the AJAirconTest app through RunningApp on a devices file of air-conditioner units, then
 * checks the screen and the units themselves. Each unit from Unit has its services in a fixed
 * order: index 0 is the air conditioner with Active, 1 is the temperature and 2 is the humidity,
 * which are the indices Set takes. A row is checked as name, temperature, humidity and then the
 * numbered toggle.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using com.example.JEM1427AirConditioner;
using Windows.Devices.AllJoyn;
using Xunit;
using static Json;

/// <summary>
/// 001_AJAirconTest as it starts, one test per job.
/// </summary>
public class AirconTests
{
    private static string Unit(string uniqueName, string name, string active) => Device(uniqueName, name,
        Service("JEM1427AirConditioner", "\"Active\":" + active),
        Service("CurrentTemperature", "\"CurrentValue\":26.5"),
        Service("CurrentHumidity", "\"CurrentValue\":55"));

    private static RunningApp Start(params string[] units) => new RunningApp(typeof(AJAirconTest.MainPage), Devices(units));

    [Fact]
    public void Units_are_listed_by_name()
    {
        using var app = Start(Unit(":ac.1", "Living", "false"), Unit(":ac.2", "Bedroom", "false"));

        Assert.Contains("Living", app.WaitFor("Bedroom"));
    }

    [Fact]
    public void The_row_shows_the_unit_s_readings_and_state_and_keeps_them_current()
    {
        using var app = Start(Unit(":ac.1", "Living", "true"));
        app.WaitFor("Living  26.5  55  [1] On");

        // Device 0, service 1 is the temperature, so the row's 26.5 becomes 28.
        app.Set(0, 1, "CurrentValue", 28);

        app.WaitFor("Living  28  55  [1] On");

        // A unit that announces its temperature and humidity before its air-conditioner service
        app.Devices["devices"].AsArray().Add(JsonNode.Parse(Device(":ac.2", "Bedroom",
            Service("CurrentTemperature", "\"CurrentValue\":21.5"),
            Service("CurrentHumidity", "\"CurrentValue\":44"),
            Service("JEM1427AirConditioner", "\"Active\":true"))));
        // Edits made on Devices directly reach the app only once the file is saved; Set and Remove
        // save for themselves.
        app.Save();

        // The second unit's toggle is numbered [2], and its readings must show although its
        // services come in another order.
        app.WaitFor("Bedroom  21.5  44  [2] On");
    }

    [Fact]
    public async Task The_toggle_switches_the_unit()
    {
        using var app = Start(Unit(":ac.1", "Living", "false"));
        app.WaitFor("Living  26.5  55  [1] Off");

        app.Press("Living", "Off");
        app.WaitFor("[1] On");

        // The test's own watcher reads the same devices file and joins the unit, so it reads
        // Active as the unit holds it, not as the screen shows it.
        var watcher = new JEM1427AirConditionerWatcher(new AllJoynBusAttachment());
        var found = new TaskCompletionSource<AllJoynServiceInfo>();
        watcher.Added += (sender, info) => found.TrySetResult(info);
        watcher.Start();
        var unit = (await JEM1427AirConditionerConsumer.JoinSessionAsync(await found.Task, watcher)).Consumer;
        // Polls every 50 ms for up to 5 seconds.
        for (var end = DateTime.Now.AddSeconds(5); !(await unit.GetActiveAsync()).Active; Thread.Sleep(50))
            Assert.True(DateTime.Now < end, "the unit stays off");
    }

    [Fact]
    public void The_row_follows_the_unit_s_Active_state()
    {
        using var app = Start(Unit(":ac.1", "Living", "false"));
        app.WaitFor("Living  26.5  55  [1] Off");
        Thread.Sleep(1000);     // the state read at the start goes back to the unit through SetActive on the thread pool

        // Device 0, service 0 is the air-conditioner service.
        app.Set(0, 0, "Active", true);

        app.WaitFor("Living  26.5  55  [1] On");
    }

    [Fact]
    public void A_unit_whose_session_is_lost_leaves_the_list()
    {
        using var app = Start(Unit(":ac.1", "Living", "false"), Unit(":ac.2", "Bedroom", "false"));
        app.WaitFor("Bedroom");

        app.Remove(0);

        Assert.Contains("Bedroom", app.WaitFor(s => !s.Contains("Living"), "Living gone"));
    }
}
