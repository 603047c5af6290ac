/*
 * Abstracts file system access by path: deleting, testing for existence, writing text or bytes,
 * reading bytes, getting sizes, creating and removing directories, and listing directories from a
 * starting path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace com.ellerix.rss {
    public interface FileManipulation {
        void delete(String file);
        Boolean exists(String file);
        void write(String file, String content);
        void write(String file, byte[] content);
        void createDirectory(String path);
        void removeDirectory(String path);
        List<Directory> listDirectories(String startingFrom);
        long size(String file);
        byte[] read(String file);
    }
}
