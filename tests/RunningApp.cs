using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Xunit;

// The bus reads one environment variable, and the apps share the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Devices files in the shape of stubs/devices.json.
/// </summary>
static class Json
{
    public static string Devices(params string[] devices) => $$"""{"devices":[{{string.Join(",", devices)}}]}""";

    public static string Device(string uniqueName, string deviceName, params string[] services) =>
        $$"""{"uniqueName":"{{uniqueName}}","deviceName":"{{deviceName}}","sessionPort":7,"services":[{{string.Join(",", services)}}]}""";

    public static string Service(string name, string properties = "") => $$$"""{"interface":"com.example.{{{name}}}","properties":{{{{properties}}}}}""";

    /// <summary>
    /// A picture file whose JPEG header gives 32x24.
    /// </summary>
    public static string Picture()
    {
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 17, 8, 0, 24, 0, 32, 3, 1, 0x22, 0, 0xFF, 0xD9 });
        return path;
    }
}

/// <summary>
/// One of the apps, started by its Main on a devices file that the test writes and edits; the test
/// reads the screen that the app prints and types on its standard input.
/// </summary>
sealed class RunningApp : IDisposable
{
    public readonly JsonNode Devices;
    private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    private readonly Screen screen = new Screen();
    private readonly Keys keys = new Keys();
    private readonly TextWriter stdout = Console.Out;
    private readonly TextReader stdin = Console.In;
    private readonly Thread thread;
    private Exception failure;

    public RunningApp(Type app, string devices)
    {
        Devices = JsonNode.Parse(devices);
        Save();
        Environment.SetEnvironmentVariable("ALLJOYN_DEVICES", path);
        Console.SetOut(screen);
        Console.SetIn(keys);
        thread = new Thread(() =>
        {
            try { app.Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }); }
            catch (Exception e) { failure = e; }
        });
        thread.Start();
    }

    public void Save() => File.WriteAllText(path, Devices.ToJsonString());

    public void Set(int device, int service, string property, JsonNode value)
    {
        Devices["devices"][device]["services"][service]["properties"][property] = value;
        Save();
    }

    public void Remove(int device)
    {
        Devices["devices"].AsArray().RemoveAt(device);
        Save();
    }

    public string WaitFor(string shown) => WaitFor(s => s.Contains(shown), shown);

    public string WaitFor(Func<string, bool> shows, string what)
    {
        for (var end = DateTime.Now.AddSeconds(15); !shows(screen.Last); Thread.Sleep(50))
            Assert.True(DateTime.Now < end && failure == null, $"Waited for {what}: {failure}\n{screen.Last}");
        return screen.Last;
    }

    /// <summary>
    /// Types the number of the control labelled so on the screen line that shows row.
    /// </summary>
    public void Press(string row, string label)
    {
        var line = screen.Last.Split('\n').First(l => l.Contains(row));
        keys.Lines.Add(Regex.Match(line, @"\[(\d+)\] " + Regex.Escape(label)).Groups[1].Value);
    }

    /// <summary>
    /// Returns once the app has run all that was handed to its UI thread before.
    /// </summary>
    public void Settle()
    {
        WaitFor("---- screen ----");
        CoreApplication.MainView.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => { }).Wait();
    }

    public void Dispose()
    {
        Application.Current?.Exit();
        thread.Join();
        Console.SetOut(stdout);
        Console.SetIn(stdin);
        File.Delete(path);
        Assert.Null(failure);
    }

    private sealed class Screen : StringWriter
    {
        public volatile string Last = "";
        public override void Write(string value) => Last = value;
    }

    private sealed class Keys : TextReader
    {
        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        public override string ReadLine() => Lines.Take();
    }
}
