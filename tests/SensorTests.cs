/*
 * Runs the AllJoynSensorTest app on two sensor boxes and checks the polled readings, the signal
 * events and what happens when a box is removed. Each box from Box has five services in a fixed
 * order: temperature, humidity, motion, water and a wattmeter whose Watt array holds one reading
 * per meter.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Json;

/// <summary>
/// 003_AllJoynSensorTest as it starts, one test per job.
/// </summary>
public class SensorTests
{
    private static string Box(string uniqueName, string name, string temperature, string watts) => Device(uniqueName, name,
        Service("CurrentTemperature", "\"CurrentValue\":" + temperature),
        Service("CurrentHumidity", "\"CurrentValue\":40"),
        Service("PIRMotionSensor", "\"bMoving\":false"),
        Service("WaterDetector", "\"bDetected\":false"),
        Service("Wattmeter", "\"Watt\":[" + watts + "]"));

    private static RunningApp Start() => new RunningApp(typeof(AllJoynSensorTest.App),
        Devices(Box(":box.1", "Kitchen", "22.5", "120,-1"), Box(":box.2", "Garage", "8", "5")));

    [Fact]
    public void Each_box_is_found_once_with_its_name()
    {
        using var app = Start();

        var screen = app.WaitFor(s => s.Contains("Kitchen") && s.Contains("Garage"), "both boxes");

        Assert.Single(Regex.Matches(screen, "Kitchen"));
        Assert.Single(Regex.Matches(screen, "Garage"));
    }

    [Fact]
    public void A_poll_lists_each_box_with_the_readings_of_the_file()
    {
        using var app = Start();

        var screen = app.WaitFor("Garage");

        // The Kitchen's Watt array 120,-1 shows 120W for meter 1 and shows meter 2 as not
        // connected, while the Garage's single 5 gives only one meter.
        Assert.Contains("Kitchen" + System.Environment.NewLine + "    22.5℃  40%  モーションセンサ:False  水センサ:False  電力計1:  120W  電力計2: センサ未接続", screen);
        Assert.Contains("Garage" + System.Environment.NewLine + "      8℃  40%  モーションセンサ:False  水センサ:False  電力計1:    5W", screen);
    }

    [Fact]
    public void Motion_and_water_signals_append_an_event_naming_the_box()
    {
        using var app = Start();
        // Settle waits for the first screen and the UI work queued before it, so the file changes
        // only after the app has started.
        app.Settle();

        // Device 0, service 2 is the Kitchen's motion sensor; device 1, service 3 below is the
        // Garage's water detector.
        app.Set(0, 2, "bMoving", true);
        app.WaitFor("Kitchen" + System.Environment.NewLine + "    シグナル:MotionSensorDetected, センサ値:True");
        app.Set(1, 3, "bDetected", true);
        app.WaitFor("Garage" + System.Environment.NewLine + "    シグナル:WaterSensorDetected, センサ値:True");
    }

    [Fact]
    public void A_box_removed_from_the_file_is_no_longer_polled()
    {
        using var app = Start();
        app.Settle();

        app.Remove(1);

        Assert.DoesNotContain("Garage", app.WaitFor("Kitchen"));
    }
}
