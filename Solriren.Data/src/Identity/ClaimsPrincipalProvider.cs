/*
 * Holds the ClaimsPrincipal supplied at construction and returns that same instance on every call,
 * without reading or changing it.
 */
using System.Security.Claims;

namespace Solriren.Data.Identity
{
    public class ClaimsPrincipalProvider : IClaimsPrincipalProvider
    {
        readonly ClaimsPrincipal claimsPrincipal;

        public ClaimsPrincipalProvider(ClaimsPrincipal claimsPrincipal)
        {
            this.claimsPrincipal = claimsPrincipal;
        }

        public ClaimsPrincipal GetClaimsPrincipal()
        {
            return claimsPrincipal;
        }
    }
}
