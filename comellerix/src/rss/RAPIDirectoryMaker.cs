using System;
using System.Collections.Generic;
using OpenNETCF.Desktop.Communication;

namespace com.ellerix.rss {
    /// <summary>
    /// Lists a directory of the device and every directory below it; "" is the device's root, so
    /// its children are named "\A", "\A\B" and so on.
    /// </summary>
    public class RAPIDirectoryMaker {
        public static List<Directory> makeListing(RAPI rapi, String directory) {
            List<Directory> list = new List<Directory>();

            addListing(rapi, directory, list);
            return list;
        }

        private static void addListing(RAPI rapi, String directory, List<Directory> list) {
            List<File> files = new List<File>();
            List<String> children = new List<String>();

            list.Add(new Directory(directory, files));
            foreach (FileInformation info in rapi.EnumFiles(directory)) {
                if (info.IsDirectory) {
                    children.Add(directory + "\\" + info.FileName);
                } else {
                    files.Add(new File(directory + "\\" + info.FileName, info.LastWriteTime));
                }
            }
            foreach (String child in children) {
                addListing(rapi, child, list);
            }
        }
    }
}
