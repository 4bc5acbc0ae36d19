/*
 * Audit link that ties one Activity to an affected entity and to its parent, each given by an
 * EntityType and an id, along with the Action taken and the changed values.
 */
using Solriren.Data.Enums;

namespace Solriren.Data.Models.Audit
{
    public class ActivityEntity
    {
        public long Id { get; set; }
        public long ActivityId { get; set; }
        public Activity Activity { get; set; }
        public Enums.Action Action { get; set; }
        public long EntityTypeId { get; set; }
        public EntityType EntityType { get; set; }
        public long EntityId { get; set; }
        public long ParentTypeId { get; set; }
        public EntityType ParentType { get; set; }
        public long ParentId { get; set; }
        public ICollection<ActivityValue> ActivityValues { get; set; }
    }
}
