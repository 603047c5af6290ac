using System;
using Microsoft.Win32;

namespace com.ellerix.rss {
    /// <summary>
    /// Registers the ActiveSync service so that it is started when the user logs in. Dispose closes
    /// the startup key.
    /// </summary>
    class ActiveSyncInstaller : IDisposable {
        private const string StartupKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string ActiveSyncService = "ReallySimpleSnaggerActiveSyncService";
        private const string ActiveSyncServiceApp = "RSSSyncService.exe";
        private RegistryKey key;

        /// <summary>
        /// Opens the startup key of the current user.
        /// </summary>
        public ActiveSyncInstaller() {
            RegistryKeyPermissionCheck check = RegistryKeyPermissionCheck.ReadWriteSubTree;
            // Opened writable so that install and uninstall can change the Run key, and created
            // when it is missing, so that installing works on a fresh registry too.
            key = Registry.CurrentUser.CreateSubKey(StartupKey, check);
        }

        /// <summary>
        /// Determines whether the service is started at login.
        /// </summary>
        /// <returns>True if the service is registered.</returns>
        public bool isInstalled() {
            try {
                // Only a string value counts as registered; a value of any other type reads as not
                // installed.
                string value = key.GetValue(ActiveSyncService, null) as string;
                if (value == null)
                    return false;
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Registers the service to start at login.
        /// </summary>
        public void install() {
            string directory = RSSConfig.getInstallationDirectory();
            // The path is a plain concatenation, so the installation directory must already end
            // with a path separator.
            key.SetValue(ActiveSyncService, directory + ActiveSyncServiceApp);
        }

        /// <summary>
        /// Removes the service from the startup list.
        /// </summary>
        public void uninstall() {
            key.DeleteValue(ActiveSyncService);
        }

        public void Dispose() {
            key.Close();
        }
    }
}
