using System;

namespace com.ellerix.networking {
    /// <summary>
    /// Fetches the content of one URL. Instances come from create, which asks the factory in force:
    /// CSharpHTTP unless another one, such as TestHTTP.createTest, has been handed in.
    /// </summary>
    public abstract class HTTP {
        public delegate HTTP Factory(string type, URL url);

        private static Factory factory = null;
        /// <summary>
        /// Milliseconds a request may take; RSSConfig sets it from the stored settings.
        /// </summary>
        protected static int defaultTimeout = 100000;
        protected URL url;

        public HTTP(URL url) {
            this.url = url;
        }

        public static void setTimeout(int timeout) {
            defaultTimeout = timeout;
        }

        /// <summary>
        /// A null factory brings back CSharpHTTP.
        /// </summary>
        public static void setFactory(Factory f) {
            factory = f;
        }

        public static HTTP create(string type, URL url) {
            if (factory == null) {
                return new CSharpHTTP(url);
            }
            return factory(type, url);
        }

        public abstract string get();
        public abstract byte[] getBinary();
        public abstract URL getActualURL();
    }
}
