/*
 * Client side of com.example.Camera1. A watcher finds cameras, JoinSessionAsync joins one and
 * yields a consumer, and the consumer calls the producer's Capture and GetPicture methods over
 * that session. Each result pairs the AllJoyn status with any returned data, and every task is
 * already complete when it is returned.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.AllJoyn;

namespace com.example.Camera1
{
    public sealed class Camera1Watcher : ServiceWatcher<Camera1Watcher>
    {
        public Camera1Watcher(AllJoynBusAttachment busAttachment) : base(busAttachment, "com.example.Camera1") { }
    }

    public sealed class Camera1Consumer : ServiceConsumer<Camera1Consumer>
    {
        public static Task<Camera1JoinSessionResult> JoinSessionAsync(AllJoynServiceInfo serviceInfo, Camera1Watcher watcher)
        {
            var consumer = new Camera1Consumer();
            var status = consumer.Join(serviceInfo, watcher);
            // Consumer is null unless the join returned Ok, so callers check Status or Consumer
            // before calling any method.
            return Task.FromResult(new Camera1JoinSessionResult { Status = status, Consumer = status == AllJoynStatus.Ok ? consumer : null });
        }

        /// <summary>
        /// Capture's output is discarded; only the status comes back.
        /// </summary>
        public Task<Camera1CaptureResult> CaptureAsync() =>
            Task.FromResult(new Camera1CaptureResult { Status = Session.Call("Capture", out _) });

        public Task<Camera1GetPictureResult> GetPictureAsync()
        {
            var status = Session.Call("GetPicture", out var data);
            return Task.FromResult(new Camera1GetPictureResult { Status = status, Data = data });
        }
    }

    public sealed class Camera1JoinSessionResult
    {
        public int Status { get; internal set; }
        public Camera1Consumer Consumer { get; internal set; }
    }

    public sealed class Camera1CaptureResult
    {
        public int Status { get; internal set; }
    }

    public sealed class Camera1GetPictureResult
    {
        public int Status { get; internal set; }
        /// <summary>
        /// Filled whatever the status, so it is read only when Status is Ok.
        /// </summary>
        public IList<byte> Data { get; internal set; }
    }
}
