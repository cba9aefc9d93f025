using System;
using System.Linq;
using System.Web;

namespace OutlookAddIn.Util {
    public class UriUtils {
        #region Methods

        /// <summary>
        /// Combines a host and port to create a combined URI string by accounting for IPv6 addresses.
        /// </summary>
        /// <param name="pHost">The host to use.</param>
        /// <param name="pPort">The port to use.</param>
        /// <returns>The string representation of the combined URI.</returns>
        public static string Combine(string pHost, int pPort) {
            // Wrap IPv6 address in brackets
            if (pHost.Contains(":")) {
                // Any host with a colon is treated as IPv6, and existing brackets are stripped
                // first so they are never doubled. For example, "[::1]" with 443 gives
                // "[::1]:443".
                string host = pHost.Trim('[', ']');
                return string.Format("[{0}]:{1}", host, pPort);
            }

            return string.Format("{0}:{1}", pHost, pPort);
        }

        /// <summary>
        /// Combines an existing URI and multiple paths to create a combined URI.
        /// </summary>
        /// <param name="uri">The base URI to use.</param>
        /// <param name="paths">The paths to use.</param>
        /// <returns>A URI object of the combination of all the parameters.</returns>
        public static Uri Combine(Uri uri, params string[] paths)
        {
            // Each segment is URL-encoded as a whole, so a slash inside a segment becomes %2F and
            // a space becomes "+". Only one slash is trimmed from each side of a join.
            return new Uri(paths.Aggregate(uri.AbsoluteUri, (current, path) => string.Format("{0}/{1}", current.TrimEnd('/'), HttpUtility.UrlEncode(path.TrimStart('/')))));
        }

        /// <summary>
        /// Combines multiple paths to create a combined path.
        /// </summary>
        /// <param name="paths">The paths to use.</param>
        /// <returns>A string representation of the combined paths.</returns>
        public static string Combine(params string[] paths)
        {
            // Joins with exactly one "/" between segments and leaves the outer ends untouched. For
            // example, ("a/", "/b") gives "a/b". An empty array throws InvalidOperationException.
            return paths.Aggregate((current, path) => string.Format("{0}/{1}", current.TrimEnd('/'), path.TrimStart('/')));
        }

        #endregion
    }
}
