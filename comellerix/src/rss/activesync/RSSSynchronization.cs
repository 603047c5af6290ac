namespace RSSSynchronization {
    /// <summary>
    /// The remote side of a synchronization observer: the same calls, made from another process.
    /// </summary>
    public interface SynchronizationObserver : com.ellerix.rss.activesync.SynchronizationObserver {
    }

    /// <summary>
    /// What the sync service offers other processes: observers that subscribe, with a replay of
    /// the current state when asked, and a way to stop the service.
    /// </summary>
    public interface SynchronizationManager {
        void add(SynchronizationObserver observer, bool updateToCurrent);
        void remove(SynchronizationObserver observer);
        void stopService();
    }

    /// <summary>
    /// Tells the sync service that an update of the working directory starts or has finished.
    /// </summary>
    public interface RSSUpdateNotification {
        void startingUpdate();
        void finishedUpdate();
    }
}
