using System;
using System.Collections.Generic;

namespace com.ellerix.rss {
    /// <summary>
    /// A file of a directory listing, named by its full path.
    /// </summary>
    public class File {
        private String filename;
        private DateTime lastModified;

        public File(String filename, DateTime lastModified) {
            this.filename = filename;
            this.lastModified = lastModified;
        }

        public String getFilename() { return filename; }
        public DateTime getLastModified() { return lastModified; }
    }

    /// <summary>
    /// One directory of a listing, named by its full path, with the files directly inside it.
    /// </summary>
    public class Directory {
        private String directory;
        private List<File> files;

        public Directory(String directory, List<File> files) {
            this.directory = directory;
            this.files = files;
        }

        public String getDirectory() { return directory; }
        public List<File> getFiles() { return files; }
    }
}
