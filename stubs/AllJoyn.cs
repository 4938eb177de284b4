// Stand-in for Windows.Devices.AllJoyn and the devices on the AllJoyn network. There is no bus here:
// the devices are read from the JSON file named by the environment variable ALLJOYN_DEVICES, and the
// file is followed while the program runs. Only the members that the project and its proxies call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.AllJoyn
{
    public static class AllJoynStatus
    {
        public static int Ok => 0;
        public static int Fail => 1;
    }

    public sealed class AllJoynServiceInfo
    {
        public AllJoynServiceInfo(string uniqueName, string objectPath, ushort sessionPort)
        {
            UniqueName = uniqueName;
            ObjectPath = objectPath;
            SessionPort = sessionPort;
        }
        public string UniqueName { get; }
        public string ObjectPath { get; }
        public ushort SessionPort { get; }
    }

    public sealed class AllJoynSessionLostEventArgs { }

    public sealed class AllJoynMessageInfo
    {
        public AllJoynMessageInfo(string senderUniqueName) { SenderUniqueName = senderUniqueName; }
        public string SenderUniqueName { get; }
    }

    public sealed class AllJoynAboutDataView
    {
        public string DeviceName { get; private set; }

        /// <summary>
        /// Reads the About data of the device; an unknown unique name or session port throws.
        /// </summary>
        public static Task<AllJoynAboutDataView> GetDataBySessionPortAsync(string uniqueName, AllJoynBusAttachment busAttachment, ushort sessionPort)
        {
            lock (busAttachment.Network.Gate)
            {
                var device = busAttachment.Network.Find(uniqueName, sessionPort) ?? throw new InvalidOperationException("No About data from " + uniqueName);
                return Task.FromResult(new AllJoynAboutDataView { DeviceName = device.DeviceName });
            }
        }
    }

    /// <summary>
    /// The bus that an app attaches to: it reaches the devices of the file that ALLJOYN_DEVICES names.
    /// </summary>
    public sealed class AllJoynBusAttachment
    {
        internal readonly AllJoynNetwork Network = AllJoynNetwork.Of(Environment.GetEnvironmentVariable("ALLJOYN_DEVICES"));

        /// <summary>
        /// Starts a watcher of one interface: every device announces again, and later new devices
        /// announce to it too.
        /// </summary>
        public void Watch(string interfaceName, Action<AllJoynServiceInfo> added) => Network.Watch(interfaceName, added);

        /// <summary>
        /// Joins the session of one service of a device; null when the device or port is not there.
        /// </summary>
        public AllJoynSession JoinSession(AllJoynServiceInfo serviceInfo, string interfaceName) => Network.JoinSession(serviceInfo, interfaceName);
    }

    /// <summary>
    /// The devices of one file (unset or missing: none), shared by every bus attachment of this
    /// process, and read again whenever the file changes.
    /// </summary>
    internal sealed class AllJoynNetwork
    {
        private static readonly Dictionary<string, AllJoynNetwork> networks = new Dictionary<string, AllJoynNetwork>();
        internal readonly object Gate = new object();
        private readonly string path;
        private readonly Timer timer;
        private string text;
        private List<Device> devices = new List<Device>();
        private readonly List<(string Interface, Action<AllJoynServiceInfo> Added)> watchers = new List<(string, Action<AllJoynServiceInfo>)>();

        public static AllJoynNetwork Of(string name)
        {
            var path = string.IsNullOrEmpty(name) ? "" : Path.GetFullPath(name);
            lock (networks)
            {
                if (!networks.TryGetValue(path, out var network))
                    networks[path] = network = new AllJoynNetwork(path);
                return network;
            }
        }

        private AllJoynNetwork(string path)
        {
            this.path = path;
            Reload();
            if (path.Length > 0)
                timer = new Timer(_ => Reload(), null, 200, 200);
        }

        public void Watch(string interfaceName, Action<AllJoynServiceInfo> added)
        {
            List<Action> announce;
            lock (Gate)
            {
                watchers.Add((interfaceName, added));
                announce = Announcements(devices);
            }
            announce.ForEach(a => a());
        }

        public AllJoynSession JoinSession(AllJoynServiceInfo serviceInfo, string interfaceName)
        {
            lock (Gate)
            {
                var service = Find(serviceInfo.UniqueName, serviceInfo.SessionPort)?.Services.Find(s => s.Interface == interfaceName);
                if (service == null)
                    return null;
                var session = new AllJoynSession(this, service);
                service.Sessions.Add(session);
                return session;
            }
        }

        internal Device Find(string uniqueName, ushort sessionPort) =>
            devices.Find(d => d.UniqueName == uniqueName && d.SessionPort == sessionPort);

        // For each device, each service in file order, each started watcher of its interface.
        private List<Action> Announcements(IEnumerable<Device> announcing) =>
            (from d in announcing
             from s in d.Services
             from w in watchers
             where w.Interface == s.Interface
             let info = new AllJoynServiceInfo(d.UniqueName, "/" + s.Interface.Replace('.', '/'), d.SessionPort)
             select (Action)(() => w.Added(info))).ToList();

        private void Reload()
        {
            var raise = new List<Action>();
            lock (Gate)
            {
                List<Device> next;
                string now;
                try
                {
                    now = File.Exists(path) ? File.ReadAllText(path) : null;
                    if (now == text)
                        return;
                    next = Parse(now);
                }
                catch (Exception)
                {
                    return;     // a file that is being written (empty or cut short): read it again on the next round
                }
                text = now;
                foreach (var gone in devices.Where(d => !next.Exists(n => n.UniqueName == d.UniqueName)))
                {
                    gone.Gone = true;
                    raise.AddRange(gone.Services.SelectMany(s => s.Sessions).Select(s => (Action)s.Lose));
                }
                var added = new List<Device>();
                for (int i = 0; i < next.Count; i++)
                {
                    var old = devices.Find(d => d.UniqueName == next[i].UniqueName);
                    if (old == null)
                    {
                        added.Add(next[i]);
                        continue;
                    }
                    old.DeviceName = next[i].DeviceName;
                    foreach (var service in next[i].Services)
                    {
                        var known = old.Services.Find(s => s.Interface == service.Interface);
                        if (known == null)
                            continue;
                        known.Picture = service.Picture;
                        foreach (var property in service.InFile.Where(p => !JsonNode.DeepEquals(p.Value, known.InFile[p.Key])))
                            raise.AddRange(known.Store(property.Key, property.Value));
                        known.InFile = service.InFile;
                    }
                    next[i] = old;
                }
                devices = next;
                raise.AddRange(Announcements(added));
            }
            raise.ForEach(a => a());
        }

        private List<Device> Parse(string json)
        {
            var list = new List<Device>();
            if (json == null)
                return list;
            foreach (var d in JsonNode.Parse(json)["devices"].AsArray())
            {
                var device = new Device { UniqueName = (string)d["uniqueName"], DeviceName = (string)d["deviceName"], SessionPort = (ushort)d["sessionPort"] };
                foreach (var s in d["services"].AsArray())
                    device.Services.Add(new Service
                    {
                        Device = device,
                        Interface = (string)s["interface"],
                        Picture = (string)s["picture"] is string p ? Path.Combine(Path.GetDirectoryName(path), p) : null,
                        InFile = (JsonObject)s["properties"]?.DeepClone() ?? new JsonObject(),
                        Properties = (JsonObject)s["properties"]?.DeepClone() ?? new JsonObject(),
                    });
                list.Add(device);
            }
            return list;
        }

        internal sealed class Device
        {
            public string UniqueName, DeviceName;
            public ushort SessionPort;
            public bool Gone;
            public readonly List<Service> Services = new List<Service>();
        }

        internal sealed class Service
        {
            public Device Device;
            public string Interface, Picture;
            public JsonObject Properties, InFile;     // the device's values; the file's, as last read
            public byte[] Capture;
            public readonly List<AllJoynSession> Sessions = new List<AllJoynSession>();

            /// <summary>
            /// Stores a value, set or changed in the file; a changed one gives the PropertyChanged signal to every joined session.
            /// </summary>
            public IEnumerable<Action> Store(string name, JsonNode value)
            {
                if (Properties.TryGetPropertyValue(name, out var old) && JsonNode.DeepEquals(old, value))
                    return Enumerable.Empty<Action>();
                Properties[name] = value?.DeepClone();
                return Sessions.Select(s => (Action)(() => s.Signal(name, value)));
            }
        }
    }

    /// <summary>
    /// One joined session with one service of a device: reads and sets its properties, calls its
    /// methods, and brings its PropertyChanged signal and the loss of the device.
    /// </summary>
    public sealed class AllJoynSession
    {
        private readonly AllJoynNetwork bus;
        private readonly AllJoynNetwork.Service service;

        internal AllJoynSession(AllJoynNetwork bus, AllJoynNetwork.Service service)
        {
            this.bus = bus;
            this.service = service;
        }

        public event TypedEventHandler<AllJoynSession, AllJoynSessionLostEventArgs> Lost;

        /// <summary>
        /// The service's PropertyChanged signal: the property's name and its new value.
        /// </summary>
        public event Action<string, JsonNode> PropertyChanged;

        internal void Lose() => Lost?.Invoke(this, new AllJoynSessionLostEventArgs());

        internal void Signal(string name, JsonNode value) => PropertyChanged?.Invoke(name, value);

        public int GetProperty<T>(string name, out T value)
        {
            value = default;
            lock (bus.Gate)
            {
                if (service.Device.Gone || !service.Properties.TryGetPropertyValue(name, out var node))
                    return AllJoynStatus.Fail;
                value = node.Deserialize<T>();
                return AllJoynStatus.Ok;
            }
        }

        public int SetProperty<T>(string name, T value)
        {
            IEnumerable<Action> signals;
            lock (bus.Gate)
            {
                if (service.Device.Gone)
                    return AllJoynStatus.Fail;
                signals = service.Store(name, JsonSerializer.SerializeToNode(value)).ToList();
            }
            foreach (var signal in signals)
                signal();
            return AllJoynStatus.Ok;
        }

        /// <summary>
        /// A method call. Camera1: Capture reads the picture file as it is now, GetPicture returns
        /// the bytes of the last capture.
        /// </summary>
        public int Call(string method, out byte[] reply)
        {
            reply = null;
            lock (bus.Gate)
            {
                if (service.Device.Gone)
                    return AllJoynStatus.Fail;
                if (method == "Capture")
                {
                    try
                    {
                        service.Capture = File.ReadAllBytes(service.Picture);
                    }
                    catch (Exception)
                    {
                        return AllJoynStatus.Fail;
                    }
                }
                else if (method == "GetPicture" && service.Capture != null)
                    reply = service.Capture;
                else
                    return AllJoynStatus.Fail;
                return AllJoynStatus.Ok;
            }
        }
    }
}
