/*
 * Fetches a URL as text or bytes through WebRequest. File URLs are read straight from disk; HTTP
 * URLs are fetched with caching disabled, the base class's timeout, any stored credentials, and
 * redirects followed. Each HTTP fetch records the final request address in location, which
 * getActualURL turns back into a URL. Every failure is rethrown with the URL prefixed to its
 * message.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.IO;
using System.Text;

namespace com.ellerix.networking {
    public class CSharpHTTP : HTTP {
        private ICredentials credentials;
        private String location;

        public CSharpHTTP(URL url) : base(url) {
            // The lookup happens only here, so credentials added to the list later do not reach
            // this instance.
            credentials = CredentialList.getInstance().getCredential(url);
        }

        /// <summary>
        /// Turns a file URL's path into a local path by dropping its first character and decoding
        /// only %20, so "/C:/feeds/a%20b.xml" becomes "C:/feeds/a b.xml".
        /// </summary>
        private String normalizePath() {
            return url.getPath().Substring(1).Replace("%20", " ");
        }

        public override string get() {
            try {
                WebRequest rqst = WebRequest.Create(url.ToUri());
                HttpWebRequest httpRqst = rqst as HttpWebRequest;

                if (httpRqst == null) {
                    FileWebRequest fileRqst = rqst as FileWebRequest;

                    if (fileRqst == null) {
                        throw new IOException("Unknown object type: " + rqst.GetType());
                    }

                    StringBuilder builder = new StringBuilder();
                    // Each line is given back its newline, so tokens on either side stay apart.
                    using (StreamReader reader = new StreamReader(normalizePath())) {
                        for (; ; ) {
                            string line = reader.ReadLine();

                            if (line == null) {
                                break;
                            }
                            // ReadLine drops \r\n, \n and \r alike, so the text comes back with \n
                            // line ends, including after the last line.
                            builder.Append(line).Append('\n');
                        }
                    }
                    return builder.ToString();
                }
                // NoCacheNoStore bypasses every cache, so each call goes to the server.
                HttpRequestCachePolicy policy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                httpRqst.CachePolicy = policy;
                httpRqst.Timeout = defaultTimeout;
                if (credentials != null) {
                    httpRqst.Credentials = credentials;
                }
                httpRqst.AllowAutoRedirect = true;
                WebResponse response = httpRqst.GetResponse();

                // Address is the URI after any redirects rather than the one requested;
                // getActualURL reports it.
                location = httpRqst.Address.ToString();
                using (response) {
                    Stream respBody = response.GetResponseStream();
                    // The body is decoded as UTF-8 whatever charset the response declares.
                    System.Text.Encoding encoding = Encoding.GetEncoding("utf-8");
                    StreamReader respReader = new StreamReader(respBody, encoding);
                    char[] buffer = new char[4096];
                    int count = respReader.Read(buffer, 0, buffer.Length);
                    StringBuilder respBuilder = new StringBuilder();

                    while (count > 0) {
                        respBuilder.Append(new String(buffer, 0, count));
                        count = respReader.Read(buffer, 0, buffer.Length);
                    }
                    respReader.Close();
                    if (response != null) {
                        response.Close();
                    }
                    return respBuilder.ToString();
                }
            } catch (Exception e) {
                // The original exception is kept as the inner exception.
                throw new Exception(url.ToString() + ": " + e.Message, e);
            }
        }
        public override byte[] getBinary() {
            try {
                WebRequest rqst = WebRequest.Create(url.ToString());
                HttpWebRequest httpRqst = rqst as HttpWebRequest;

                if (httpRqst == null) {
                    FileWebRequest fileRqst = rqst as FileWebRequest;

                    if (fileRqst == null) {
                        throw new IOException("Unknown object type: " + rqst.GetType());
                    }
                    // Reads the whole file in 32768-byte chunks; a read that returns 0 marks the
                    // end.
                    using (FileStream fs = new FileStream(normalizePath(), FileMode.Open, FileAccess.Read)) {
                        using (MemoryStream stream = new MemoryStream()) {
                            byte[] bytes = new byte[32768];

                            for (;;) {
                                int n = fs.Read(bytes, 0, bytes.Length);

                                if (n <= 0) {
                                    return stream.ToArray();
                                }
                                stream.Write(bytes, 0, n);
                            }
                        }
                    }
                }

                HttpRequestCachePolicy policy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                httpRqst.CachePolicy = policy;
                httpRqst.Timeout = defaultTimeout;
                if (credentials != null) {
                    httpRqst.Credentials = credentials;
                }

                // The client's default redirect handling applies.
                WebResponse response = httpRqst.GetResponse();
                location = httpRqst.Address.ToString();
                Stream respBody = response.GetResponseStream();

                long length = response.ContentLength;
                // A negative length means it is not sent; the body is then read until it ends.
                // Otherwise the body is read as it arrives, up to the announced length.
                using (response)
                using (MemoryStream stream = new MemoryStream()) {
                    byte[] bytes = new byte[32768];

                    for (;;) {
                        int toRead = bytes.Length;

                        // Example: with a length of 40000, the first read asks for 32768 bytes,
                        // and a full read leaves 7232. The next read asks for only 7232, and
                        // reaching 0 stops the loop without another read. If the stream ends while
                        // bytes are still owed, EndOfStreamException is thrown.
                        if (length >= 0) {
                            if (length == 0) {
                                break;
                            }
                            if (length < toRead) {
                                toRead = (int)length;
                            }
                        }
                        int n = respBody.Read(bytes, 0, toRead);

                        if (n <= 0) {
                            if (length > 0) {
                                throw new System.IO.EndOfStreamException(url.ToString() + ": Expected " + length + " more bytes");
                            }
                            break;
                        }
                        stream.Write(bytes, 0, n);
                        if (length > 0) {
                            length -= n;
                        }
                    }
                    respBody.Close();
                    response.Close();

                    return stream.ToArray();
                }
            } catch (Exception e) {
                throw new Exception(url.ToString() + ": " + e.Message, e);
            }
        }

        /// <summary>
        /// Builds a URL from the address stored by the last HTTP get or getBinary on this instance;
        /// file reads do not set it.
        /// </summary>
        public override URL getActualURL() {
            return new URL(location);
        }
    }
}
