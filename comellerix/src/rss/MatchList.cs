/*
 * A MatchList tests URLs and, on a match, acts on one through the file operations, returning a
 * CanVisit result.
 */
using System;
using com.ellerix.networking;
using com.ellerix.engine;

namespace com.ellerix.rss {
    public interface MatchList {
        Boolean matches(String url);
        CanVisit doAction(FileManipulation fileManip, Site site, URL url);
    }
    public enum OnMatchAction {
        Ignore,
        Save1x1Image,
        SaveEmptyFile
    }
}
