/*
 * A named property of an EntityType, with its Type held as a string and referenced by the
 * ActivityValue rows that record its changes.
 */
namespace Solriren.Data.Models.Audit
{
    public class EntityProperty
    {
        public long Id { get; set; }
        public long EntityTypeId { get; set; }
        public EntityType EntityType { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public ICollection<ActivityValue> ActivityValues { get; set; } 
    }
}
