using System;
using System.Collections.Generic;
using System.IO;

namespace com.ellerix.rss {
    /// <summary>
    /// Lists a directory of this machine and every directory below it. Names are built as the
    /// start path followed by "\" and each name, the way the rest of the program writes paths.
    /// </summary>
    public class FilesystemDirectoryMaker {
        public static List<Directory> makeListing(String directory) {
            List<Directory> list = new List<Directory>();

            addListing(directory, list);
            return list;
        }

        private static void addListing(String directory, List<Directory> list) {
            List<File> files = new List<File>();
            DirectoryInfo info = new DirectoryInfo(directory);

            list.Add(new Directory(directory, files));
            foreach (FileInfo file in info.GetFiles()) {
                files.Add(new File(directory + "\\" + file.Name, file.LastWriteTime));
            }
            foreach (DirectoryInfo child in info.GetDirectories()) {
                addListing(directory + "\\" + child.Name, list);
            }
        }
    }
}
