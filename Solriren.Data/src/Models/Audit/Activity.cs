/*
 * Audit record of one action by a user at a UTC time, owning its ActivityEntity rows.
 */
namespace Solriren.Data.Models.Audit
{
    public class Activity
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public DateTime TimestampUtc { get; set; }
        public string Summary { get; set; }
        public ICollection<ActivityEntity> ActivityEntities { get; set; }
    }
}
