/*
 * Declares one method that supplies a ClaimsPrincipal for the caller.
 */
using System.Security.Claims;

namespace Solriren.Data.Identity;

public interface IClaimsPrincipalProvider
{
    ClaimsPrincipal GetClaimsPrincipal();
}
