/*
 * Carries a URL together with a user name and password as plain values.
 */
using System;

namespace com.ellerix.networking {
    public struct CredentialInformation {
        public URL url;
        public String username;
        public String password;
    }
}
