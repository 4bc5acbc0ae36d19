/*
 * Declares one method that returns the authorized user as an IAuthorizedUser.
 */
namespace Solriren.Data.Identity;

public interface IAuthorizedUserProvider
{
    public IAuthorizedUser GetAuthorizedUser();
}
