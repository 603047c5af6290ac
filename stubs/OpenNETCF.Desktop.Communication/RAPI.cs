// STAND-IN for the handheld reached over ActiveSync (RAPI), which these machines lack. It is not
// the real library: the device's storage is the local folder named by the environment variable
// RAPI_DEVICE_ROOT (device path \A\B is <root>/A/B), and the device is present while that folder
// exists. Only the members that the project calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace OpenNETCF.Desktop.Communication {
    public delegate void ActiveHandler();
    public delegate void DisconnectHandler();

    /// <summary>
    /// One entry of a device directory listing.
    /// </summary>
    public class FileInformation {
        public string FileName;
        public bool IsDirectory;
        public DateTime LastWriteTime;
    }

    /// <summary>
    /// Raises Active when the device folder appears and Disconnect when it goes, checking twice a
    /// second.
    /// </summary>
    public class ActiveSync {
        public event ActiveHandler Active;
        public event DisconnectHandler Disconnect;
        private bool present;
        private Timer timer;

        internal ActiveSync() {
            present = RAPI.deviceRoot() != null && Directory.Exists(RAPI.deviceRoot());
            timer = new Timer(new TimerCallback(check), null, 500, 500);
        }

        private void check(object state) {
            bool now = RAPI.deviceRoot() != null && Directory.Exists(RAPI.deviceRoot());

            if (now == present) {
                return;
            }
            present = now;
            if (now && Active != null) {
                Active();
            } else if (!now && Disconnect != null) {
                Disconnect();
            }
        }
    }

    public class RAPI : IDisposable {
        public enum RAPIFileTime {
            CreateTime,
            LastAccessTime,
            LastWriteTime
        }

        private bool connected;
        private ActiveSync activeSync;

        internal static string deviceRoot() {
            return Environment.GetEnvironmentVariable("RAPI_DEVICE_ROOT");
        }

        /// <summary>
        /// The local path of a device path: its backslashes become this machine's separators
        /// under the device folder.
        /// </summary>
        private static string local(string devicePath) {
            string relative = devicePath.Replace('\\', '/').Trim('/');

            return relative.Length == 0 ? deviceRoot() : Path.Combine(deviceRoot(), relative);
        }

        public bool DevicePresent {
            get { return deviceRoot() != null && Directory.Exists(deviceRoot()); }
        }

        public bool Connected {
            get { return connected && DevicePresent; }
        }

        public ActiveSync ActiveSync {
            get {
                if (activeSync == null) {
                    activeSync = new ActiveSync();
                }
                return activeSync;
            }
        }

        /// <summary>
        /// Waits up to timeoutSeconds for the device to be present.
        /// </summary>
        public void Connect(bool sync, int timeoutSeconds) {
            DateTime until = DateTime.Now.AddSeconds(timeoutSeconds);

            while (!DevicePresent && DateTime.Now < until) {
                Thread.Sleep(100);
            }
            connected = DevicePresent;
        }

        public void Disconnect() {
            connected = false;
        }

        public void Dispose() {
            connected = false;
        }

        public void CreateDeviceDirectory(string path) {
            Directory.CreateDirectory(local(path));
        }

        public void CopyFileToDevice(string localFile, string deviceFile, bool overwrite) {
            File.Copy(localFile, local(deviceFile), overwrite);
        }

        public void SetDeviceFileTime(string path, RAPIFileTime kind, DateTime time) {
            switch (kind) {
                case RAPIFileTime.CreateTime:
                    File.SetCreationTime(local(path), time);
                    break;
                case RAPIFileTime.LastAccessTime:
                    File.SetLastAccessTime(local(path), time);
                    break;
                default:
                    File.SetLastWriteTime(local(path), time);
                    break;
            }
        }

        public bool DeviceFileExists(string path) {
            return File.Exists(local(path));
        }

        public void DeleteDeviceFile(string path) {
            File.Delete(local(path));
        }

        public void RemoveDeviceDirectory(string path) {
            Directory.Delete(local(path));
        }

        /// <summary>
        /// The files and directories directly inside a device directory, named without their path.
        /// </summary>
        public FileInformation[] EnumFiles(string directory) {
            List<FileInformation> list = new List<FileInformation>();
            DirectoryInfo info = new DirectoryInfo(local(directory));

            foreach (FileSystemInfo entry in info.GetFileSystemInfos()) {
                FileInformation file = new FileInformation();

                file.FileName = entry.Name;
                file.IsDirectory = entry is DirectoryInfo;
                file.LastWriteTime = entry.LastWriteTime;
                list.Add(file);
            }
            return list.ToArray();
        }
    }
}
