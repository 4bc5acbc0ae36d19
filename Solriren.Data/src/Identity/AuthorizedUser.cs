/*
 * Exposes the current user's Id, read from the injected claims principal.
 */
using Solriren.Data.Models.Identity;
using Microsoft.AspNetCore.Identity;
using System.Security.Claims;

namespace Solriren.Data.Identity
{
    public class AuthorizedUser : IAuthorizedUser
    {
        readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        readonly UserManager<User> userManager;

        public AuthorizedUser(IClaimsPrincipalProvider claimsPrincipalProvider, UserManager<User> userManager)
        {
            this.claimsPrincipalProvider = claimsPrincipalProvider;
            this.userManager = userManager;
        }

        /// <summary>
        /// Recomputed on every read. Convert.ToInt64 gives 0 when GetUserId returns null and throws
        /// FormatException on a non-numeric id.
        /// </summary>
        public long Id => Convert.ToInt64(userManager.GetUserId(claimsPrincipalProvider.GetClaimsPrincipal()));
    }
}
