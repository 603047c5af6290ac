/*
 * Implements FileManipulation by joining each relative name onto RSSConfig.getWorkingDirectory()
 * with a backslash and passing the result to System.IO. The working directory is read again on
 * every call, so a change applies at once.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace com.ellerix.rss {
    /// <summary>
    /// FileManipulation over this machine's file system. Names are relative to the working
    /// directory, e.g. "content\x.html", and a write makes the directories it needs.
    /// </summary>
    public class FilesystemManipulation : FileManipulation {
        private static String path(String file) {
            return RSSConfig.getWorkingDirectory() + "\\" + file;
        }

        public void delete(String file) { System.IO.File.Delete(path(file)); }
        public Boolean exists(String file) { return System.IO.File.Exists(path(file)); }
        public void write(String file, String content) {
            // UTF8Encoding(false) writes no byte-order mark.
            write(file, new System.Text.UTF8Encoding(false).GetBytes(content));
        }
        public void write(String file, byte[] content) {
            // Backslashes become the platform separator so GetDirectoryName finds the parent where
            // '\' is not a separator. "content\x.html" creates the content directory, and
            // CreateDirectory does nothing when it already exists.
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path(file).Replace('\\', Path.DirectorySeparatorChar)));
            System.IO.File.WriteAllBytes(path(file), content);
        }
        public void createDirectory(String directory) { System.IO.Directory.CreateDirectory(path(directory)); }
        /// <summary>
        /// Not recursive: Directory.Delete only removes an empty directory.
        /// </summary>
        public void removeDirectory(String directory) { System.IO.Directory.Delete(path(directory)); }
        public List<Directory> listDirectories(String startingFrom) { return FilesystemDirectoryMaker.makeListing(path(startingFrom)); }
        public long size(String file) { return new FileInfo(path(file)).Length; }
        public byte[] read(String file) { return System.IO.File.ReadAllBytes(path(file)); }
    }
}
