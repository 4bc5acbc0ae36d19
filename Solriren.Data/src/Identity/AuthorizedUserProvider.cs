/*
 * Hands back the IAuthorizedUser it was constructed with, the same instance on every call, so
 * callers get whatever user the container injected.
 */
using Solriren.Data.Models.Identity;
using Microsoft.AspNetCore.Identity;

namespace Solriren.Data.Identity
{
    public class AuthorizedUserProvider : IAuthorizedUserProvider
    {
        readonly IAuthorizedUser authorizedUser;

        public AuthorizedUserProvider(IAuthorizedUser authorizedUser)
        {
            this.authorizedUser = authorizedUser;
        }

        public IAuthorizedUser GetAuthorizedUser()
        {
            return authorizedUser;
        }
    }
}
