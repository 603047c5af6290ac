using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;

namespace com.ellerix.rss {
    /// <summary>
    /// Tells whether this is the only running instance of the program of a name. The first instance
    /// claims the name by listening on a loopback port made from it, since a named Mutex is not
    /// shared between processes here; a later one finds the port taken and, through
    /// RaiseOtherProcess, asks the first to bring its window to the front.
    /// </summary>
    public class SingleProgramInstance : IDisposable {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TcpListener listener;
        private int port;

        public SingleProgramInstance(string name) {
            int hash = 0;

            foreach (char ch in name) {
                hash = (hash * 31 + ch) % 10000;
            }
            port = 40000 + hash;
            try {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                Thread thread = new Thread(new ThreadStart(listen));
                thread.IsBackground = true;
                thread.Start();
            } catch (SocketException) {
                listener = null;
            }
        }

        public bool isSingleInstance() {
            return listener != null;
        }

        /// <summary>
        /// Each connection is a request to bring the first window of this program to the front.
        /// </summary>
        private void listen() {
            try {
                for (;;) {
                    listener.AcceptTcpClient().Close();
                    if (Application.OpenForms.Count != 0) {
                        Form form = Application.OpenForms[0];

                        form.Invoke(new MethodInvoker(delegate() {
                            if (form.WindowState == FormWindowState.Minimized) {
                                form.WindowState = FormWindowState.Normal;
                            }
                            form.Activate();
                        }));
                    }
                }
            } catch (Exception e) {
                log.Debug("No longer listening for other instances: " + e.Message);
            }
        }

        public void RaiseOtherProcess() {
            try {
                new TcpClient("127.0.0.1", port).Close();
            } catch (SocketException e) {
                log.Warn("Unable to reach the running instance: " + e.Message);
            }
        }

        public void Dispose() {
            if (listener != null) {
                listener.Stop();
                listener = null;
            }
        }
    }
}
