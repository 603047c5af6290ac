using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using log4net;

namespace com.ellerix.rss.activesync {
    /// <summary>
    /// Connects the sync service with the other processes of this machine over .NET Remoting on
    /// the loopback address: the service publishes its synchronization manager and its update
    /// notification, and viewers and updates reach them as clients.
    /// </summary>
    public class CORBA {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const int Port = 18731;
        private const string ManagerName = "SynchronizationManager";
        private const string NotificationName = "UpdateNotification";

        private static bool clientChannel = false;
        private static ClientSynchronizationObserver subscribed = null;

        /// <summary>
        /// Passes the calls of the service on to an observer of this process, in order, on a
        /// thread of its own: the service's call returns at once, so it never waits for a window
        /// of this process that may itself be waiting for the service, as during the replay. When
        /// the subscriber has a synchronization context, such as a window's, the calls run
        /// through it.
        /// </summary>
        class ClientSynchronizationObserver : MarshalByRefObject, RSSSynchronization.SynchronizationObserver {
            private delegate void Call();

            private SynchronizationObserver observer;
            private Queue<Call> calls = new Queue<Call>();
            private SynchronizationContext context = SynchronizationContext.Current;

            public ClientSynchronizationObserver(SynchronizationObserver observer) {
                this.observer = observer;
            }

            public override object InitializeLifetimeService() {
                // never expiring
                return null;
            }

            private void send(Call call) {
                lock (calls) {
                    calls.Enqueue(call);
                    if (calls.Count == 1) {
                        ThreadPool.QueueUserWorkItem(new WaitCallback(deliver));
                    }
                }
            }

            private void deliver(object state) {
                for (;;) {
                    Call call;

                    lock (calls) {
                        call = calls.Peek();
                    }
                    try {
                        if (context == null) {
                            call();
                        } else {
                            context.Send(delegate(object o) { call(); }, null);
                        }
                    } catch (Exception e) {
                        log.Warn("Observer failed: " + e.Message, e);
                    }
                    lock (calls) {
                        calls.Dequeue();
                        if (calls.Count == 0) {
                            return;
                        }
                    }
                }
            }

            public void changeStatus(string status) { send(delegate() { observer.changeStatus(status); }); }
            public void start() { send(delegate() { observer.start(); }); }
            public void setLastError(string error) { send(delegate() { observer.setLastError(error); }); }
            public void setDirectoryCount(int count) { send(delegate() { observer.setDirectoryCount(count); }); }
            public void processingDirectory(string name) { send(delegate() { observer.processingDirectory(name); }); }
            public void copyingFile(string name, string reason) { send(delegate() { observer.copyingFile(name, reason); }); }
            public void removingFile(string file) { send(delegate() { observer.removingFile(file); }); }
            public void removingDirectory(string directory) { send(delegate() { observer.removingDirectory(directory); }); }
            public void complete() { send(delegate() { observer.complete(); }); }
        }

        /// <summary>
        /// A channel on the loopback address that takes calls at the port, 0 for any free one.
        /// </summary>
        private static void registerChannel(string name, int port) {
            BinaryServerFormatterSinkProvider server = new BinaryServerFormatterSinkProvider();
            server.TypeFilterLevel = TypeFilterLevel.Full;
            IDictionary properties = new Hashtable();

            properties["name"] = name;
            properties["port"] = port;
            properties["bindTo"] = "127.0.0.1";
            properties["machineName"] = "127.0.0.1";
            ChannelServices.RegisterChannel(new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), server), false);
        }

        /// <summary>
        /// Publishes the service's synchronization manager and update notification.
        /// </summary>
        public static void initializeServer(UpdateNotification notify, SynchronizationObserverList list, ServiceStopper stopper) {
            lock (typeof(CORBA)) {
                registerChannel("RSSSyncServer", Port);
                clientChannel = true;
            }
            RemotingServices.Marshal(new CorbaSynchronizationManager(list, stopper), ManagerName);
            RemotingServices.Marshal(new CorbaUpdateNotification(notify), NotificationName);
            log.Info("Listening for clients on port " + Port);
        }

        private static object getRemote(Type type, string name) {
            lock (typeof(CORBA)) {
                if (!clientChannel) {
                    registerChannel("RSSSyncClient", 0);
                    clientChannel = true;
                }
            }
            return Activator.GetObject(type, "tcp://127.0.0.1:" + Port + "/" + name);
        }

        private static RSSSynchronization.SynchronizationManager getManager() {
            return (RSSSynchronization.SynchronizationManager)getRemote(typeof(RSSSynchronization.SynchronizationManager), ManagerName);
        }

        /// <summary>
        /// The running service's update notification; when no service runs, its calls are logged
        /// and do nothing.
        /// </summary>
        public static UpdateNotification getUpdateNotification() {
            return new WrappedCorbaUpdateNotification((RSSSynchronization.RSSUpdateNotification)getRemote(typeof(RSSSynchronization.RSSUpdateNotification), NotificationName));
        }

        /// <summary>
        /// Subscribes an observer of this process to the running service; false when no service
        /// answers.
        /// </summary>
        public static bool subscribeObserver(SynchronizationObserver observer, bool updateToCurrent) {
            try {
                ClientSynchronizationObserver client = new ClientSynchronizationObserver(observer);

                getManager().add(client, updateToCurrent);
                subscribed = client;
                return true;
            } catch (Exception e) {
                log.Warn("Unable to subscribe to the service: " + e.Message, e);
                return false;
            }
        }

        public static void unsubscribeObserver() {
            if (subscribed == null) {
                return;
            }
            try {
                getManager().remove(subscribed);
            } catch (Exception e) {
                log.Warn("Unable to unsubscribe from the service: " + e.Message, e);
            }
            subscribed = null;
        }

        /// <summary>
        /// Asks the running service to stop; with none running, that is logged.
        /// </summary>
        public static void stopService() {
            try {
                getManager().stopService();
            } catch (Exception e) {
                log.Error("Unable to stop the service: " + e.Message, e);
            }
        }
    }
}
