/*
 * Names four actions on a record: created, viewed, updated and deleted.
 */
namespace Solriren.Data.Enums
{

    public enum Action
    {
        Created, Viewed, Updated, Deleted
    }
}
