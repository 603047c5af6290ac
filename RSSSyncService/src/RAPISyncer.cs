/*
 * Copies the local working directory onto the handheld over RAPI, then removes whatever the local
 * side no longer has. One worker thread, started by startThread, loops in run. Each pass waits on
 * a semaphore that start releases, connects, lists both trees, and copies new or newer directories
 * and files to the device. It then deletes device directories and files that have no local
 * counterpart. stop records a reason that checkForStop turns into an exception between steps, so a
 * sync can be cut short. Each step is reported to the observer, and complete is called after each
 * attempt whatever its outcome.
 */
using System;
using com.ellerix.rss;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using OpenNETCF.Desktop.Communication;

namespace com.ellerix.rss.activesync
{
    class RAPISyncer
    {
        /// <summary>
        /// Field initializers have already read both directories from RSSConfig when this body
        /// runs, so an empty handheld directory makes construction fail after the RAPI object has
        /// been created.
        /// </summary>
        public RAPISyncer(SynchronizationObserver observer)
        {
            this.rapi = new RAPI();
            this.observer = observer;
            if (deviceDirectory.Length == 0)
            {
                throw new Exception("The handheld is not yet configured.  Please edit your properties in ReallySimpleSnagger.");
            }
        }

        ~RAPISyncer()
        {
            if (this.rapi != null)
            {
                this.rapi.Dispose();
            }
        }

        public RAPI getRAPI()
        {
            return this.rapi;
        }

        private String systemDirectory = RSSConfig.getWorkingDirectory();
        private String deviceDirectory = RSSConfig.getHandheldDirectory();

        /// <summary>
        /// Initial count 0 and maximum 1: the worker blocks until a start, and several starts
        /// before it wakes add up to a single sync. Because it is named, it is a system object that
        /// any other process opening the same name would share.
        /// </summary>
        private Semaphore semaphore = new Semaphore(0, 1, "Syncer");

        /// <summary>
        /// Clears any pending stop reason first, so a new request is not cancelled at its first
        /// checkForStop, then wakes the worker. If the semaphore is already at its maximum, a sync
        /// is already queued and the extra request is only logged.
        /// </summary>
        public void start()
        {
            lock (this)
            {
                this.stopProcessing = null;
                try
                {
                    this.semaphore.Release();
                }
                catch (SemaphoreFullException sfe)
                {
                    log.Warn("Attempting to signal sync thread, but semaphore has already been signaled.  It may have just been set or the sync thread has died.", sfe);
                }
            }
        }

        /// <summary>
        /// Only records the reason; the running sync notices it at its next checkForStop, so a file
        /// copy already under way finishes first.
        /// </summary>
        public void stop(String reason)
        {
            lock (this)
            {
                this.stopProcessing = reason;
            }
        }

        /// <summary>
        /// Reports the reason to the observer and throws, which unwinds run to its catch and
        /// finally blocks; those disconnect and call complete.
        /// </summary>
        private void checkForStop()
        {
            lock (this)
            {
                if (this.stopProcessing != null)
                {
                    observer.setLastError("Synchronization has been stopped: " + this.stopProcessing);
                    throw new Exception("Synchronization has stopped: " + this.stopProcessing);
                }
            }
        }

        protected void run()
        {
            while (true)
            {
                observer.changeStatus("Waiting for a synchronization request...");
                this.semaphore.WaitOne();
                try
                {
                    observer.changeStatus("Connecting to the device.");
                    this.rapi.Connect(true, 10);
                    if (!this.rapi.Connected)
                    {
                        observer.setLastError("RAPI could not connect to the device.");
                        log.Error("RAPI could not connect to the device after " + 10 + " seconds; aborting.");
                        // continue inside the try still runs the finally block, so a failed
                        // connect is followed by Disconnect and complete even though
                        // observer.start was never called.
                        continue;
                    }

                    this.checkForStop();
                    this.observer.start();

                    observer.changeStatus("Creating directory listing on the filesystem.");
                    List<Directory> systemList = DirectoryMakerUtilities.sort(
                        FilesystemDirectoryMaker.makeListing(systemDirectory));

                    this.checkForStop();

                    observer.changeStatus("Creating directory listing on the device.");
                    List<Directory> deviceList = DirectoryMakerUtilities.sort(
                        RAPIDirectoryMaker.makeListing(this.rapi, deviceDirectory));

                    this.checkForStop();

                    // The count covers both passes: system directories in the copy loop and device
                    // directories in the cleanup loop, each of which calls processingDirectory
                    // once per directory.
                    observer.setDirectoryCount(systemList.Count + deviceList.Count);

                    observer.changeStatus("Synchronizing device...");

                    foreach (Directory directory in systemList)
                    {
                        observer.processingDirectory(directory.getDirectory());
                        this.checkForStop();
                        // The value normalizeDirectory returns for the local directory is appended
                        // to deviceDirectory, giving the device path that is looked up in the
                        // device listing.
                        String directoryToCheck = DirectoryMakerUtilities.normalizeDirectory(systemDirectory, directory.getDirectory());
                        Directory onDevice = DirectoryMakerUtilities.getDirectory(deviceList,
                            (this.deviceDirectory + directoryToCheck));

                        if (onDevice == null)
                        {
                            String createDirectory = this.deviceDirectory + directoryToCheck;
                            log.Info("Creating directory on device: " + createDirectory);

                            try
                            {
                                this.rapi.CreateDeviceDirectory(createDirectory);
                            }
                            catch (Exception rei)
                            {
                                observer.setLastError("Could not create directory " + createDirectory + " on device.");
                                throw new Exception("Could not create directory " + createDirectory + " on device.", rei);
                            }
                            // The new directory is given an empty file list, so no device file
                            // matches below and every file in it is copied.
                            onDevice = new Directory(directoryToCheck, new List<File>());
                        }

                        // Files whose full path equals this one, compared case-insensitively, are
                        // never copied to the device.
                        String sites = (this.systemDirectory + "\\Sites.xml").ToLower();

                        foreach (File file in directory.getFiles())
                        {
                            this.checkForStop();

                            File deviceFile = DirectoryMakerUtilities.getFile(onDevice,
                                (this.deviceDirectory + DirectoryMakerUtilities.normalizeDirectory(systemDirectory, file.getFilename())));

                            bool copyFile = false;
                            String copyReason = "";

                            if (!file.getFilename().ToLower().Equals(sites))
                            {
                                if (deviceFile == null)
                                {
                                    copyReason = "File does not exist on device.";
                                    copyFile = true;
                                }
                                else
                                {
                                    // ToFileTimeUtc counts 100-nanosecond ticks, so dividing by
                                    // TicksPerSecond gives whole seconds. Subtracting one from the
                                    // local time lets a one-second difference pass. With a device
                                    // time of 100, a local 102 becomes 101 and the file is copied,
                                    // while a local 101 becomes 100 and it is not. A device file
                                    // newer than the local one is never copied.
                                    long deviceTime = deviceFile.getLastModified().ToFileTimeUtc() / TimeSpan.TicksPerSecond;
                                    long fileTime = (file.getLastModified().ToFileTimeUtc() / TimeSpan.TicksPerSecond) - 1;


                                    if (deviceTime < fileTime)
                                    {
                                        copyReason = "File is older on device.";
                                        copyFile = true;
                                    }
                                }
                            }

                            if (copyFile)
                            {
                                observer.copyingFile(file.getFilename(), copyReason);

                                String outfile = this.deviceDirectory + DirectoryMakerUtilities.normalizeDirectory(systemDirectory, file.getFilename());

                                log.Info("Copying file " + outfile + " because " + copyReason);

                                try
                                {
                                    this.rapi.CopyFileToDevice(file.getFilename(),
                                         outfile, true);
                                    // Stamping the device copy with the local modification time
                                    // keeps the next run's comparison from copying the file again.
                                    this.rapi.SetDeviceFileTime(outfile, RAPI.RAPIFileTime.LastWriteTime, file.getLastModified());
                                }
                                catch (Exception iex)
                                {
                                    // The observer is told here and again by the outer catch,
                                    // which reports the message of this wrapping exception.
                                    observer.setLastError("Could not copy " + file.getFilename() + " to " + outfile);
                                    throw new Exception("Could not copy " + file.getFilename() + " to " + outfile, iex);
                                }
                            }
                        }
                    }

                    // The directories are currently sorted with the
                    // shallowest directories at the front of the list.
                    // In order to clean off correctly, we need to do this
                    // from the bottom up, so we reverse the list so
                    // the deepest directories are first.
                    deviceList.Reverse();
                    observer.changeStatus("Cleaning up the device...");

                    foreach (Directory directory in deviceList)
                    {
                        observer.processingDirectory(directory.getDirectory());
                        this.checkForStop();
                        // Device directories are mapped back to local paths the same way, using
                        // deviceDirectory as the base and systemDirectory as the prefix.
                        String directoryToCheck = DirectoryMakerUtilities.normalizeDirectory(this.deviceDirectory, directory.getDirectory());
                        Directory onSystem = DirectoryMakerUtilities.getDirectory(systemList,
                            (this.systemDirectory + directoryToCheck));

                        String completeDirName = directory.getDirectory();

                        if (onSystem == null)
                        {
                            log.Info("Removing directory " + this.deviceDirectory + "\\" + directory.getDirectory() + " because it is no longer referenced on the system.");

                            // We need to remove all of the files first...
                            foreach (File file in directory.getFiles())
                            {
                                try
                                {
                                    // File names in the device listing are full device paths and
                                    // are passed to RAPI as they are; files already gone from the
                                    // device are skipped.
                                    if (this.rapi.DeviceFileExists(file.getFilename()))
                                    {
                                        observer.removingFile(file.getFilename());
                                        this.rapi.DeleteDeviceFile(file.getFilename());
                                    }
                                }
                                catch (Exception rei)
                                {
                                    // Delete failures here are not sent to the observer directly;
                                    // the outer catch reports them.
                                    throw new Exception("Could not delete " + completeDirName + "\\" + file.getFilename(), rei);
                                }
                            }

                            // Then we can delete the directory.
                            observer.removingDirectory(directory.getDirectory());
                            try
                            {
                                this.rapi.RemoveDeviceDirectory(completeDirName);
                            }
                            catch (Exception rei)
                            {
                                throw new Exception("Could not delete the directory " + completeDirName, rei);
                            }
                        }
                        else
                        {
                            // Each device file is checked against every local file in the matching
                            // directory, mapping each local name to its device path and ignoring
                            // case. A local Sites.xml that the copy pass skips still counts as a
                            // match, so a device copy of it is kept.
                            foreach (File file in directory.getFiles())
                            {
                                bool found = false;

                                String checkFileName = file.getFilename();
                                String checkFileNameLower = checkFileName.ToLower();
                                foreach (File sysFile in onSystem.getFiles())
                                {
                                    String filecompare = this.deviceDirectory + DirectoryMakerUtilities.normalizeDirectory(this.systemDirectory, sysFile.getFilename());

                                    if (filecompare.ToLower().Equals(checkFileNameLower))
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    try
                                    {
                                        if (this.rapi.DeviceFileExists(file.getFilename()))
                                        {
                                            observer.removingFile(file.getFilename());
                                            this.rapi.DeleteDeviceFile(file.getFilename());
                                        }
                                    }
                                    catch (Exception rei)
                                    {
                                        throw new Exception("Could not delete " + completeDirName + "\\" + file.getFilename(), rei);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception exec)
                {
                    // Any failure, including a stop raised by checkForStop, ends only this
                    // attempt; the loop goes back to waiting for the next start.
                    observer.setLastError("Exception: " + exec.Message);
                    log.Error("Exception: " + exec.Message, exec);
                }
                finally
                {
                    try
                    {
                        // Disconnect errors are logged and swallowed so that complete is still
                        // reached.
                        this.rapi.Disconnect();
                    }
                    catch (Exception dex)
                    {
                        log.Error("Caught exception disconnecting from device", dex);
                    }
                    this.observer.complete();
                }
            }
        }
        public void startThread()
        {
            this.thread = new Thread(new ThreadStart(this.run));
            this.thread.Start();
        }

        public void stopThread()
        {
            // stop is set first so that a sync in progress reports the reason if it reaches
            // checkForStop; Abort then ends the thread, including when it is blocked in WaitOne.
            if ((this.thread != null) && (this.thread.IsAlive))
            {
                this.stop("Thread needs to stop.");
                this.thread.Abort();
            }
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private Thread thread;
        /// <summary>
        /// Null means no stop is pending; start, stop and checkForStop read and write it only under
        /// lock (this).
        /// </summary>
        private String stopProcessing;
        private SynchronizationObserver observer;
        private RAPI rapi;
    }
}
