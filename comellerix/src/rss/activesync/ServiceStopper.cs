/*
 * Declares callback interfaces for stopping a service, announcing the start and end of an update,
 * and observing a synchronization run's status, errors, directories, and file copies or removals.
 */
namespace com.ellerix.rss.activesync {
    public interface ServiceStopper {
        void stopService();
    }
    public interface UpdateNotification {
        void startingUpdate();
        void finishedUpdate();
    }
    public interface SynchronizationObserver {
        void changeStatus(string status);
        void start();
        void setLastError(string error);
        void setDirectoryCount(int count);
        void processingDirectory(string name);
        void copyingFile(string name, string reason);
        void removingFile(string file);
        void removingDirectory(string directory);
        void complete();
    }
}
