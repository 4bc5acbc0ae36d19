/*
 * One changed property under an ActivityEntity, keeping the old and new values as strings whatever
 * the property's declared Type.
 */
namespace Solriren.Data.Models.Audit
{
    public class ActivityValue
    {
        public long Id { get; set; }
        public long ActivityEntityId { get; set; }
        public ActivityEntity ActivityEntity { get; set; }
        public long EntityPropertyId { get; set; }
        public EntityProperty EntityProperty { get; set; }
        public string PreviousValue { get; set; }
        public string CurrentValue { get; set; }
    }
}
