using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Devices.AllJoyn;
using Windows.Foundation;
using Windows.UI.Core;

namespace com.example
{
    /// <summary>
    /// What every generated watcher does: Start looks for the producers of one interface, and each
    /// one found is Added. Events reach their handlers on the UI thread of a running app.
    /// </summary>
    public abstract class ServiceWatcher<TWatcher> where TWatcher : ServiceWatcher<TWatcher>
    {
        internal readonly AllJoynBusAttachment BusAttachment;
        internal readonly string InterfaceName;
        private readonly CoreDispatcher dispatcher = CoreApplication.MainView.Dispatcher;

        protected ServiceWatcher(AllJoynBusAttachment busAttachment, string interfaceName)
        {
            BusAttachment = busAttachment;
            InterfaceName = interfaceName;
        }

        public event TypedEventHandler<TWatcher, AllJoynServiceInfo> Added;

        public void Start() => BusAttachment.Watch(InterfaceName, info => Dispatch.Raise(dispatcher, () => Added?.Invoke((TWatcher)this, info)));
    }

    internal static class Dispatch
    {
        /// <summary>
        /// On the UI thread of the app that ran when the proxy was made; where it happens without one.
        /// </summary>
        public static void Raise(CoreDispatcher dispatcher, Action raise)
        {
            if (dispatcher != null)
                dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => raise());
            else
                raise();
        }
    }

    /// <summary>
    /// What every generated consumer does: joins the session of the producer that a watcher found,
    /// and raises SessionLost when the session is lost.
    /// </summary>
    public abstract class ServiceConsumer<TConsumer> where TConsumer : ServiceConsumer<TConsumer>
    {
        internal AllJoynSession Session;
        private AllJoynServiceInfo serviceInfo;
        private readonly CoreDispatcher dispatcher = CoreApplication.MainView.Dispatcher;

        public event TypedEventHandler<TConsumer, AllJoynSessionLostEventArgs> SessionLost;

        internal int Join<TWatcher>(AllJoynServiceInfo info, ServiceWatcher<TWatcher> watcher) where TWatcher : ServiceWatcher<TWatcher>
        {
            serviceInfo = info;
            Session = watcher.BusAttachment.JoinSession(info, watcher.InterfaceName);
            if (Session == null)
                return AllJoynStatus.Fail;
            Session.Lost += (session, args) => Dispatch.Raise(dispatcher, () => SessionLost?.Invoke((TConsumer)this, args));
            return AllJoynStatus.Ok;
        }

        /// <summary>
        /// Hands the producer's PropertyChanged signal on, with the sender's unique name.
        /// </summary>
        internal void OnPropertyChanged(Action<AllJoynMessageInfo, JsonNode> received) =>
            Session.PropertyChanged += (name, value) => Dispatch.Raise(dispatcher, () => received(new AllJoynMessageInfo(serviceInfo.UniqueName), value));
    }
}
