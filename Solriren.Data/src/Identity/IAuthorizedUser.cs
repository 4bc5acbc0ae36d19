/*
 * Declares a user identity that exposes only a read-only numeric id.
 */
namespace Solriren.Data.Identity;

public interface IAuthorizedUser
{
    public long Id { get;}
}
