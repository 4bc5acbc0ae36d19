using System.Net;
using Microsoft.AspNetCore.Http;

namespace Solriren.Web.Extensions
{
    /// <summary>
    /// Useful extension method(s) to check to see if a connection is local.
    /// </summary>
    public static class ConnectionInfoExtensions
    {
        internal const string NullIPv6 = "::1";

        /// <summary>
        /// Returns a value indicating whether or not a connection
        /// comes from a privileged source. Checks to see if both the
        /// LocalIpAddress and the RemoteIpAddress are not null,
        /// if they are equal, or if the remote connection is loopback
        /// to determine if the connection is local.
        /// 
        /// Used for some APIs to provide higher priveledge actions.
        /// </summary>
        /// <param name="conn">The HttpRequest.HttpContext.Connection</param>
        /// <returns>bool</returns>
        public static bool IsLocal(this ConnectionInfo conn)
        {
            // A missing remote address, or one whose text form is "::1", counts as local without
            // any further check.
            if (!conn.RemoteIpAddress.IsSet()) { return true; }
            // We can take the long way home
            if (conn.LocalIpAddress.IsSet())
            {
                // When the local address is set, the two ends must match exactly. Loopback is not
                // consulted in this branch.
                return conn.RemoteIpAddress.Equals(conn.LocalIpAddress);
            }

            return IPAddress.IsLoopback(conn.RemoteIpAddress);
        }

        internal static bool IsSet(this IPAddress address)
        {
            // Compares the text form, so only the exact string "::1" is treated as unset.
            return address != null && address.ToString() != NullIPv6;
        }
    }
}
