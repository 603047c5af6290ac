/*
 * Returns the current UTC time as whole milliseconds since the Unix epoch, with any fraction
 * truncated.
 */
using System;

namespace com.ellerix.engine {
    public class Utils {
        public static long currentTimeMillis() {
            TimeSpan time = DateTime.UtcNow - new DateTime(1970, 1, 1);

            return (long)time.TotalMilliseconds;
        }
    }
}
