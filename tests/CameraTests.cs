/*
 * Runs the AllJoynCameraTest app on a devices file of cameras and checks the rows, the
 * auto-capture tick boxes and the pictures shown. Each camera from Camera has the camera interface
 * at service 0, with a picture file from Json.Picture that the screen shows as [image 32x24], and
 * a motion sensor at service 1, so Set(n, 1, "bMoving", …) moves camera n's sensor.
 */
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static Json;

/// <summary>
/// 002_AllJoynCameraTest as it starts, one test per job.
/// </summary>
public class CameraTests
{
    private static string Camera(string uniqueName, string name) => Device(uniqueName, name,
        $$"""{"interface":"com.example.Camera1","picture":"{{Picture()}}"}""",
        Service("PIRMotionSensor", "\"bMoving\":false"));

    private static RunningApp Start(params string[] cameras) => new RunningApp(typeof(AllJoynCameraTest.MainPage), Devices(cameras));

    [Fact]
    public void Cameras_are_listed_by_name_and_each_motion_sensor_joins_its_own_camera()
    {
        using var app = Start(Camera(":cam.1", "Front door"), Camera(":cam.2", "Back door"));
        app.WaitFor(s => s.Contains("Front door  [1]") && s.Contains("Back door  [3]"), "both cameras");
        // Ticks each camera's auto-capture box, whose label stays "[ ]" until it is ticked.
        app.Press("Front door", "[ ]");
        app.Press("Back door", "[ ]");
        app.WaitFor(s => Regex.Matches(s, @"\[x\]").Count == 2, "both ticked");

        // Only the back door's sensor moves, so the picture must be the back door's.
        app.Set(1, 1, "bMoving", true);

        Assert.Matches(@"\[image 32x24\]\s+Back door : \d\d:\d\d:\d\d", app.WaitFor("[image"));
    }

    [Fact]
    public void The_row_button_shows_that_camera_s_picture()
    {
        using var app = Start(Camera(":cam.1", "Front door"), Camera(":cam.2", "Back door"));
        app.WaitFor("Back door");

        app.Press("Back door", "撮影");

        Assert.Matches(@"\[image 32x24\]\s+Back door : \d\d:\d\d:\d\d", app.WaitFor("[image"));
    }

    [Fact]
    public void Motion_takes_a_picture_only_with_auto_capture_ticked()
    {
        using var app = Start(Camera(":cam.1", "Front door"));
        app.WaitFor("Front door");

        app.Set(0, 1, "bMoving", true);
        Thread.Sleep(1000);
        // Settle lets any UI work queued by the motion finish, so a missing picture is not just a
        // question of timing.
        app.Settle();
        Assert.DoesNotContain("[image", app.WaitFor("Front door"));

        app.Press("Front door", "[ ]");
        app.WaitFor("[x]");
        // The sensor is already moving, so it is reset and then moved again, which makes a fresh
        // change once the box is ticked.
        app.Set(0, 1, "bMoving", false);
        Thread.Sleep(1000);
        app.Set(0, 1, "bMoving", true);

        Assert.Matches(@"\[image 32x24\]\s+Front door : \d\d:\d\d:\d\d", app.WaitFor("[image"));
    }

    [Fact]
    public void A_camera_whose_session_is_lost_leaves_the_list()
    {
        using var app = Start(Camera(":cam.1", "Front door"), Camera(":cam.2", "Back door"));
        app.WaitFor("Back door");

        app.Remove(1);

        Assert.Contains("Front door", app.WaitFor(s => !s.Contains("Back door"), "Back door gone"));
    }
}
