// Stand-in for the UWP app platform that the apps run in: the UI thread's dispatcher and its loop,
// the application model's launch and suspend arguments, streams, and the namespaces that the apps
// import. Only the members that the project calls.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority { Normal = 0 }

    public delegate void DispatchedHandler();

    /// <summary>
    /// The UI thread's queue: Application.Start runs it, one item after the other, until Exit.
    /// </summary>
    public sealed class CoreDispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        internal volatile bool Stopped;

        /// <summary>
        /// The priority is ignored in this stub, unlike UWP, which runs queued work by priority;
        /// here everything runs in the order posted.
        /// </summary>
        public Task RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { agileCallback(); }
                finally { done.SetResult(); }
            });
            return done.Task;
        }

        internal void Post(Action action)
        {
            if (!Stopped)
                queue.Add(action);
        }

        internal void Stop()
        {
            Stopped = true;
            queue.Add(() => { });
        }

        internal void Run(Func<Exception, bool> handled, Action afterEach)
        {
            while (!Stopped)
            {
                var action = queue.Take();
                try
                {
                    action();
                }
                catch (Exception e) when (handled(e))
                {
                }
                afterEach();
            }
        }

        /// <summary>
        /// Awaits on the UI thread resume through the queue.
        /// </summary>
        internal sealed class Context : SynchronizationContext
        {
            private readonly CoreDispatcher dispatcher;
            public Context(CoreDispatcher dispatcher) { this.dispatcher = dispatcher; }
            public override void Post(SendOrPostCallback d, object state) => dispatcher.Post(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Windows.ApplicationModel.Core
{
    public static class CoreApplication
    {
        public static CoreApplicationView MainView { get; } = new CoreApplicationView();
    }

    public sealed class CoreApplicationView
    {
        /// <summary>
        /// The running app's dispatcher; null while no app runs.
        /// </summary>
        public Windows.UI.Core.CoreDispatcher Dispatcher { get; internal set; }
    }
}

namespace Windows.ApplicationModel
{
    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);

    public sealed class SuspendingEventArgs
    {
        public SuspendingOperation SuspendingOperation { get; } = new SuspendingOperation();
    }

    public sealed class SuspendingOperation
    {
        public SuspendingDeferral GetDeferral() => new SuspendingDeferral();
    }

    public sealed class SuspendingDeferral
    {
        /// <summary>
        /// Complete does nothing in this stub and nothing waits for it, whereas UWP holds
        /// suspension until the deferral is completed.
        /// </summary>
        public void Complete() { }
    }
}

namespace Windows.ApplicationModel.Activation
{
    public enum ApplicationExecutionState { NotRunning, Running, Suspended, Terminated, ClosedByUser }

    public sealed class LaunchActivatedEventArgs
    {
        /// <summary>
        /// Fixed values in this stub: every launch has empty arguments and a NotRunning previous
        /// state, unlike UWP, which reports the actual launch.
        /// </summary>
        public string Arguments { get; } = "";
        public ApplicationExecutionState PreviousExecutionState { get; } = ApplicationExecutionState.NotRunning;
    }
}

namespace Windows.Storage.Streams
{
    /// <summary>
    /// Empty in this stub, unlike the Windows Runtime interface with its size, position and read
    /// members.
    /// </summary>
    public interface IRandomAccessStream { }

    internal sealed class RandomAccessStream : IRandomAccessStream
    {
        public RandomAccessStream(Stream stream) { Stream = stream; }
        public Stream Stream { get; }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static IRandomAccessStream AsRandomAccessStream(this Stream stream) => new RandomAccessStream(stream);
    }
}

// Namespaces that the apps import and call nothing from.
namespace Windows.Foundation.Collections { internal static class Imported { } }
namespace Windows.Data.Json { internal static class Imported { } }
namespace Windows.Devices.Enumeration { internal static class Imported { } }
namespace Windows.Devices.Pwm { internal static class Imported { } }
namespace Windows.Devices.I2c { internal static class Imported { } }
namespace Windows.Devices.Gpio { internal static class Imported { } }
namespace Windows.Media.Capture { internal static class Imported { } }
namespace Windows.UI.Popups { internal static class Imported { } }
namespace Windows.UI.Xaml.Controls.Primitives { internal static class Imported { } }
namespace Windows.UI.Xaml.Input { internal static class Imported { } }
namespace Windows.UI.Xaml.Media.Animation { internal static class Imported { } }
