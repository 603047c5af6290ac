using System;
using System.Collections.Generic;

namespace com.ellerix.rss {
    /// <summary>
    /// Helpers over directory listings. Paths are Windows style, so "/" and "\" are the same
    /// separator and case is ignored.
    /// </summary>
    public class DirectoryMakerUtilities {
        private static String key(String path) {
            return path.Replace('/', '\\').TrimEnd('\\').ToLower();
        }

        /// <summary>
        /// Puts the start directory first and every directory right before its own sub-tree. The
        /// separator sorts before every other character, so "a\b" comes between "a" and "a b".
        /// </summary>
        public static List<Directory> sort(List<Directory> list) {
            list.Sort(delegate(Directory lhs, Directory rhs) {
                return String.CompareOrdinal(key(lhs.getDirectory()).Replace('\\', '\u0001'),
                    key(rhs.getDirectory()).Replace('\\', '\u0001'));
            });
            return list;
        }

        /// <summary>
        /// The path relative to directory, with "\" separators and a leading "\", e.g.
        /// "C:\RSS\a\b.html" under "C:\RSS" gives "\a\b.html"; directory itself gives "".
        /// </summary>
        public static String normalizeDirectory(String directory, String path) {
            String start = key(directory);
            String normalized = path.Replace('/', '\\').TrimEnd('\\');

            if (normalized.ToLower().StartsWith(start) && (normalized.Length == start.Length || normalized[start.Length] == '\\')) {
                return normalized.Substring(start.Length);
            }
            return normalized;
        }

        /// <summary>
        /// The directory with this path, or null.
        /// </summary>
        public static Directory getDirectory(List<Directory> list, String path) {
            String wanted = key(path);

            foreach (Directory directory in list) {
                if (key(directory.getDirectory()).Equals(wanted)) {
                    return directory;
                }
            }
            return null;
        }

        /// <summary>
        /// The file of the directory with this path, or null.
        /// </summary>
        public static File getFile(Directory directory, String path) {
            String wanted = key(path);

            foreach (File file in directory.getFiles()) {
                if (key(file.getFilename()).Equals(wanted)) {
                    return file;
                }
            }
            return null;
        }
    }
}
