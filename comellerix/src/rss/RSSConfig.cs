/*
 * Keeps the application's settings in a per-user registry key and caches the directory paths read
 * from it. initialize must run first: it opens or creates the key, configures log4net from a value
 * in that key, settles the working directory, makes it the process's current directory and passes
 * the stored HTTP timeout to the HTTP class. The directory setters update both the registry and
 * the cached fields. The other settings are read from or written to the registry on each call, and
 * most getters fall back to a default when a value is missing or cannot be parsed.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using com.ellerix.networking;
using log4net;
using log4net.Config;
using System.Reflection;

namespace com.ellerix.rss {
    public class RSSConfig {

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until initialize runs, and every method that reads or writes a setting dereferences
        /// it, so initialize has to come first.
        /// </summary>
        private static RegistryKey config = null;
        private static string workingDirectory = null;
        private static string handheldDirectory = null;
        /// <summary>
        /// Cached copies of registry values. The handheld and feed base paths hold "" when unset,
        /// and getFeedBaseDirectory relies on that.
        /// </summary>
        private static string feedBaseDirectory = null;

        public static void initialize(string application) {
            RegistryKeyPermissionCheck permission = RegistryKeyPermissionCheck.ReadWriteSubTree;
            // Opens the settings key with write access. When it is absent, the branch below opens
            // or creates each level of the path in turn, starting from Software.
            RegistryKey rss = Registry.CurrentUser.OpenSubKey("Software\\FX Development, Inc.\\ReallySimpleSnagger", permission);
            if (rss == null) {
                RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", permission);
                if (software == null) {
                    software = Registry.CurrentUser.CreateSubKey("Software", permission);
                }
                RegistryKey fxdev = software.OpenSubKey("FX Development, Inc.", permission);
                if (fxdev == null) {
                    fxdev = software.CreateSubKey("FX Development, Inc.", permission);
                }
                rss = fxdev.OpenSubKey("ReallySimpleSnagger", permission);
                if (rss == null) {
                    rss = fxdev.CreateSubKey("ReallySimpleSnagger", permission);
                }
            }

            // This has to happen before the logging XML is built, because the level in that XML
            // comes from getLoggingLevel reading this key.
            config = rss;

            // setup logging
            String xmlConfig = "<log4net>"
                + "<appender name=\"Console\" type=\"log4net.Appender.ConsoleAppender\">"
                + "<layout type=\"log4net.Layout.PatternLayout\">"
                + "<conversionPattern value=\"%5level [%thread] (%file:%line) - %message%newline\" />"
                + "</layout>"
                + "</appender>"

                + "<appender name=\"RollingFile\" type=\"log4net.Appender.RollingFileAppender\">"
                + "<file value=\"" + application + ".log\" />"
                + "<appendToFile value=\"true\" />"
                + "<maximumFileSize value=\"1024KB\" />"
                + "<rollingStyle value=\"Size\" />"
                + "<staticLogFileName value=\"true\" />"
                + "<maxSizeRollBackups value=\"10\" />"
                + "<layout type=\"log4net.Layout.PatternLayout\">"
                + "<conversionPattern value=\"%date %level %thread %logger %file:%line - %message%newline\" />"
                + "</layout>"
                + "</appender>"

                + "<root>"
                + "<level value=\"" + getLoggingLevel().ToUpper() + "\" />"
                + "<appender-ref ref=\"Console\" />"
                + "<appender-ref ref=\"RollingFile\" />"
                + "</root>"
                + "</log4net>";

            // The XML above sends output to the console and to application + ".log", rolling by
            // size at 1024KB with up to 10 backups. Its level is the registry value upper-cased,
            // so the default Info becomes INFO; the root element is handed to the configurator.
            XmlDocument log4netConfigDocument = new XmlDocument();
            log4netConfigDocument.Load(new StringReader(xmlConfig));
            XmlConfigurator.Configure(log4netConfigDocument.ChildNodes[0] as XmlElement);
            log.Info("Starting up " + application);

            // A missing value reads as "", so the fallback below runs when no working directory
            // has been stored yet.
            workingDirectory = config.GetValue("WorkingDirectory", "") as string;
            // NOTE: For users who are upgrading, .. we give them the install directory
            //       to be able to continue use.
            //
            if(workingDirectory.Length==0) {
                // With InstallDir set to C:\App the working directory becomes C:\App\RSS; without
                // InstallDir the process's current directory is the base.
                workingDirectory = config.GetValue("InstallDir", System.IO.Directory.GetCurrentDirectory()) as string;
                workingDirectory += "\\RSS";
                if (!System.IO.Directory.Exists(workingDirectory)) {
                    System.IO.Directory.CreateDirectory(workingDirectory);
                }
                // Persists the derived path so later starts skip this fallback.
                // setWorkingDirectory checks that the directory exists, so it is made before this
                // call.
                setWorkingDirectory(workingDirectory);
            }

            // Covers a stored path whose directory no longer exists: startup stops here instead of
            // carrying on in some other directory.
            if (!System.IO.Directory.Exists(workingDirectory)) {
                throw new System.Exception("Working directory does not exist: " + workingDirectory);
            }

            // From here on, relative paths used by the process resolve against the working
            // directory.
            System.IO.Directory.SetCurrentDirectory(workingDirectory);
            HTTP.setTimeout(getHttpTimeout());
            // Missing values become "", which getFeedBaseDirectory treats as unset.
            handheldDirectory = config.GetValue("HandheldDirectory", "") as string;
            feedBaseDirectory = config.GetValue("FeedBaseDirectory", "") as string;
        }

        public static RegistryKey getConfiguration() {
            return config;
        }

        /// <summary>
        /// Checks that the new directory exists and changes to it; the field and the registry
        /// receive the new value.
        /// </summary>
        public static void setWorkingDirectory(string dir) {

            if (!System.IO.Directory.Exists(dir)) {
                throw new System.Exception("Working directory does not exist: " + dir);
            }

            config.SetValue("WorkingDirectory", dir);
            System.IO.Directory.SetCurrentDirectory(dir);
            workingDirectory = dir;

        }

        public static void setHandheldDirectory(string dir) {
            config.SetValue("HandheldDirectory", dir);
            handheldDirectory = dir;
        }

        public static void setFeedBaseDirectory(string dir) {
            config.SetValue("FeedBaseDirectory", dir);
            feedBaseDirectory = dir;
        }

        public static string getHandheldDirectory() {
            return handheldDirectory;
        }

        public static string getWorkingDirectory() {
            return workingDirectory;
        }

        /// <summary>
        /// Uses the first path that is set, checking the feed base, then the handheld, then the
        /// working directory, and turns backslashes into forward slashes. For example, an empty
        /// feed base and a handheld path of E:\Feeds give E:/Feeds. Needs initialize to have run,
        /// since Length is read on the cached fields.
        /// </summary>
        public static string getFeedBaseDirectory() {
            string dir = null;
            if (feedBaseDirectory.Length == 0) {
                // NOTE: If a handheld directory is defined, this should be the base directory
                //       to resolve links from in the RSS feed.  A new configuration option could
                //       probably be added to further define this though.
                //
                if (handheldDirectory.Length == 0) {
                    dir = workingDirectory;
                } else {
                    dir = handheldDirectory;
                }
            } else {
                dir = feedBaseDirectory;
            }

            return dir.Replace('\\', '/');
        }

        /// <summary>
        /// Returns the stored feed base value unchanged, with no fallback and no slash conversion.
        /// </summary>
        public static string getActualFeedBaseDirectory() {
            return feedBaseDirectory;
        }

        public static int getMaximumPagesToKeep() {
            // The default is a boxed int, and a value written by setMaximumPagesToKeep is stored
            // as a DWORD and comes back as an int, so the cast holds for both.
            return (int)config.GetValue("SiteDefMaxPagesToKeep", 50);
        }

        public static bool getGenerateRSS() {
            try {
                // setGenerateRSS stores the bool as the text True or False, which bool.Parse reads
                // back. The non-string default gives null from the as-string cast, so bool.Parse
                // throws and the catch returns false.
                return bool.Parse(config.GetValue("SiteDefGenRSS", false) as string);
            } catch (System.Exception) {
                return false;
            }
        }

        public static IndexDescriptions getDescriptionInIndex() {
            try {
                // An unset value means "both". A non-string value yields null and maps to BOTH,
                // and if fromString throws, the catch also returns BOTH.
                string noDesc = config.GetValue("SiteDefNoDescInIndex", "both") as string;

                if (noDesc == null) {
                    return IndexDescriptions.BOTH;
                } else {
                    return IndexDescriptionsUtilities.fromString(noDesc);
                }
            } catch (System.Exception) {
                return IndexDescriptions.BOTH;
            }
        }

        public static string getInstallationDirectory() {
            try {
                return config.GetValue("InstallDir", "") as string;
            } catch (System.Exception) {
                return "";
            }
        }

        public static bool getSaveEnclosures() {
            try {
                // An unset value reads as "true", so enclosures are saved by default; text that
                // bool.Parse rejects gives false.
                return bool.Parse(config.GetValue("SiteSaveEnc", "true") as string);
            } catch (System.Exception) {
                return false;
            }
        }

        public static void setMaximumPagesToKeep(int max) {
            config.SetValue("SiteDefMaxPagesToKeep", max);
        }

        public static void setGenerateRSS(bool gen) {
            config.SetValue("SiteDefGenRSS", gen);
        }

        public static void setDescriptionInIndex(IndexDescriptions noDesc) {
            string desc = IndexDescriptionsUtilities.toString(noDesc);
            config.SetValue("SiteDefNoDescInIndex", desc);
        }

        public static void setSaveEnclosures(bool saveEnc) {
            config.SetValue("SiteSaveEnc", saveEnc);
        }

        public static int getHttpTimeout() {
            try {
                // Going through ToString and int.Parse accepts both a DWORD and a numeric string;
                // anything else falls back to 100000.
                object obj = config.GetValue("Http.Timeout", 100000);
                return int.Parse(obj.ToString());
            } catch (System.Exception) {
                return 100000;
            }
        }

        public static void setHttpTimeout(int timeout) {
            // The new timeout takes effect in HTTP at once and is also stored for the next
            // initialize.
            HTTP.setTimeout(timeout);
            config.SetValue("Http.Timeout", timeout);
        }

        public static string getLoggingLevel() {
            try {
                return config.GetValue("Logging.Level", "Info") as string;
            } catch (System.Exception) {
                return "Info";
            }
        }

        /// <summary>
        /// Only stored here; log4net picks it up when initialize next builds its configuration.
        /// </summary>
        public static void setLoggingLevel(string level) {
            config.SetValue("Logging.Level", level);
        }

    }
}
