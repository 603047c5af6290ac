/*
 * Keeps one process-wide list of network credentials, each tied to a URL, and persists them as
 * XML. add replaces the entry with an equal URL. getCredential picks the first entry whose host
 * matches and whose path prefixes the requested one, and iterate exposes entries without
 * passwords. serialize writes each entry as a "data" element holding a PasswordProtector-encoded
 * text block, and deserialize reads those elements back through CredentialInfo.create, skipping
 * any that fail to decode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Net;
using System.Security.Cryptography;
using com.ellerix.engine;

namespace com.ellerix.networking {
    public class CredentialList {
        internal class CredentialInfo {
            private URL url;
            private NetworkCredential credential;

            public CredentialInfo(URL url, NetworkCredential credential) {
                this.url = url;
                this.credential = credential;
            }
            public NetworkCredential getCredential() { return credential; }
            public URL getUrl() { return url; }
            /// <summary>
            /// Builds eleven newline-separated fields: the literal 0, then the encoded URL, user
            /// name, password and domain, each preceded by random filler and the last one also
            /// followed by it, then the empty field after the final newline. The whole block is
            /// then encoded again. The filler is fresh on every call, so serializing the same entry
            /// twice gives different text.
            /// </summary>
            public String getSerializedInfo() {
                StringBuilder builder = new StringBuilder();

                builder.Append(0);
                builder.Append("\n");
                Random insecureRnd = new Random();
                RandomNumberGenerator rnd = new RNGCryptoServiceProvider();
                addRandomData(builder, insecureRnd, rnd, 236);
                builder.Append("\n");
                builder.Append(PasswordProtector.encodePassword(url.ToString()));
                builder.Append("\n");
                addRandomData(builder, insecureRnd, rnd, 165);
                builder.Append("\n");
                builder.Append(PasswordProtector.encodePassword(credential.UserName));
                builder.Append("\n");
                addRandomData(builder, insecureRnd, rnd, 145);
                builder.Append("\n");
                builder.Append(PasswordProtector.encodePassword(credential.Password));
                builder.Append("\n");
                addRandomData(builder, insecureRnd, rnd, 253);
                builder.Append("\n");
                builder.Append(PasswordProtector.encodePassword(credential.Domain));
                builder.Append("\n");
                addRandomData(builder, insecureRnd, rnd, 364);
                builder.Append("\n");
                return PasswordProtector.encodePassword(builder.ToString());
            }
            /// <summary>
            /// Appends between 1 and size random bytes as decimal digits with no separators, so
            /// bytes 7 and 200 give "7200" and the filler never contains a newline. Random picks
            /// only the length: Next() is non-negative, so % size gives 0..size-1. The bytes
            /// themselves come from RNGCryptoServiceProvider.
            /// </summary>
            internal static void addRandomData(StringBuilder data, Random insecureRnd, RandomNumberGenerator rnd, int size) {
                byte[] bytes = new byte[insecureRnd.Next() % size + 1];

                rnd.GetBytes(bytes);
                foreach (byte ch in bytes) {
                    data.Append(ch);
                }
            }

            /// <summary>
            /// Reverses getSerializedInfo. The decoded block must split into exactly 11 fields that
            /// start with "0" and end with the empty field, and the encoded values sit at indexes
            /// 2, 4, 6 and 8. makeList trims each field, and any mismatch throws.
            /// </summary>
            public static CredentialInfo create(String data) {
                String decoded = PasswordProtector.decodePassword(data);
                StringList list = StringList.makeList(decoded, '\n');

                if (list.size() != 11) {
                    throw new Exception("Error decoding data.");
                }
                if (!list.at(0).Equals("0")) {
                    throw new Exception("Error decoding data.");
                }
                if (!list.at(10).Equals("")) {
                    throw new Exception("Error decoding data.");
                }

                String urlText = PasswordProtector.decodePassword(list.at(2));
                NetworkCredential cred = new NetworkCredential();

                cred.UserName = PasswordProtector.decodePassword(list.at(4));
                cred.Password = PasswordProtector.decodePassword(list.at(6));
                cred.Domain = PasswordProtector.decodePassword(list.at(8));

                return new CredentialInfo(new URL(urlText), cred);
            }
            /// <summary>
            /// The password is left null, so iterate exposes only the URL and user name.
            /// </summary>
            public CredentialInformation toCredentialInformation() {
                CredentialInformation info = new CredentialInformation();

                info.url = url;
                info.username = credential.UserName;
                info.password = null;

                return info;
            }
        }

        public static CredentialList getInstance() { return instance; }
        private static CredentialList instance = new CredentialList();
        private List<CredentialInfo> credentials = new List<CredentialInfo>();
        private CredentialList() {
        }

        /// <summary>
        /// Searches linearly by URL.Equals and returns -1 when no entry matches.
        /// </summary>
        internal int getIndex(URL url) {
            for (int index = 0; index < credentials.Count; index++) {
                CredentialInfo info = credentials[index];

                if (url.Equals(info.getUrl())) {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Replacing in place keeps the entry's position, which decides its precedence in
        /// getCredential.
        /// </summary>
        public void add(URL url, NetworkCredential credential) {
            int index = getIndex(url);

            if (index == -1) {
                credentials.Add(new CredentialInfo(url, credential));
            } else {
                credentials[index] = new CredentialInfo(url, credential);
            }
        }
        public void remove(URL url) {
            int index = getIndex(url);

            if (index != -1) {
                credentials.RemoveAt(index);
            }
        }

        public System.Collections.IEnumerable iterate() {
            foreach (CredentialInfo info in credentials) {
                yield return info.toCredentialInformation();
            }
        }

        /// <summary>
        /// The host comparison is exact, and the path test is a plain string prefix: an entry with
        /// path /feeds serves /feeds/a.xml on the same host. When several entries match, the
        /// earliest one wins; no match gives null.
        /// </summary>
        internal NetworkCredential getCredential(URL url) {
            String host = url.getHost();

            foreach (CredentialInfo info in credentials) {
                URL iterUrl = info.getUrl();

                if (host.Equals(iterUrl.getHost()) && url.getPath().StartsWith(iterUrl.getPath())) {
                    return info.getCredential();
                }
            }

            return null;
        }

        public void serialize(XmlDocument document, XmlElement parent) {
            foreach (CredentialInfo info in credentials) {
                XmlElement node = document.CreateElement("data");
                XmlText textNode = document.CreateTextNode(info.getSerializedInfo());

                node.AppendChild(textNode);
                parent.AppendChild(node);
            }
        }
        /// <summary>
        /// Reads only direct children named data, and appends decoded entries without checking for
        /// equal URLs already in the list.
        /// </summary>
        public void deserialize(XmlNode parent) {
            foreach (XmlNode node in parent.ChildNodes) {
                if (node.LocalName.Equals("data")) {
                    try {
                        CredentialInfo info = CredentialInfo.create(XML.getTextChild(node));
                        credentials.Add(info);
                    } catch (Exception) {
                    }
                }
            }
        }
    }
}
