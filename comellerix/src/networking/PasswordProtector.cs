using System;
using System.Security.Cryptography;
using System.Text;

namespace com.ellerix.networking {
    /// <summary>
    /// Protects a secret for the current user and writes it as Base64 text; only the same user can
    /// decode it again.
    /// </summary>
    public class PasswordProtector {
        public static String encodePassword(String text) {
            byte[] data = Encoding.UTF8.GetBytes(text == null ? "" : text);

            return Convert.ToBase64String(ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
        }

        public static String decodePassword(String text) {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);

            return Encoding.UTF8.GetString(data);
        }
    }
}
