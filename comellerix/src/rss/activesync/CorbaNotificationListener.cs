/*
 * Carries update notifications between this process and a remote peer in both directions.
 * CorbaUpdateNotification is a remotable object with no lease expiry: it logs incoming
 * startingUpdate and finishedUpdate calls and passes them on to a local UpdateNotification.
 * WrappedCorbaUpdateNotification works the other way round, presenting a remote
 * RSSUpdateNotification as a local UpdateNotification.
 */
using System;
using log4net;
using System.Reflection;

namespace com.ellerix.rss.activesync {
    class CorbaUpdateNotification : MarshalByRefObject, RSSSynchronization.RSSUpdateNotification, UpdateNotification {

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        UpdateNotification notify;

        public CorbaUpdateNotification(UpdateNotification sn) {
            notify = sn;
        }

        public override object InitializeLifetimeService() {
            // never expiring
            return null;
        }

        public void startingUpdate() {
            log.Info("Got a starting update notification.");
            notify.startingUpdate();
        }

        public void finishedUpdate() {
            log.Info("Got a finished update notification.");
            notify.finishedUpdate();
        }

    }

    class WrappedCorbaUpdateNotification : UpdateNotification {

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private RSSSynchronization.RSSUpdateNotification notify;

        public WrappedCorbaUpdateNotification(RSSSynchronization.RSSUpdateNotification notify) {
            this.notify = notify;
        }

        /// <summary>
        /// Any exception from the remote call is logged and swallowed, so it never propagates into
        /// the code that is reporting the update.
        /// </summary>
        public void startingUpdate() {
            try {
                notify.startingUpdate();
            }
            catch (System.Exception e) {
                log.Error("Error notifying remote that we are starting an update: " + e.Message, e);
            }
        }

        public void finishedUpdate() {
            try {
                notify.finishedUpdate();
            }
            catch (System.Exception e) {
                log.Error("Error notifying remote that we are complete with the update: " + e.Message, e);
            }
        }

    }

}
