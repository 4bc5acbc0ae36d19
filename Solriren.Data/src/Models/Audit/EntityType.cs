/*
 * A named kind of audited entity with its properties. It appears on ActivityEntity rows either as
 * the entity itself or as the parent.
 */
namespace Solriren.Data.Models.Audit
{
    public class EntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public ICollection<EntityProperty> EntityProperties { get; set; }
        public ICollection<ActivityEntity> ActivityEntities { get; set; }
        public ICollection<ActivityEntity> ActivityEntityParents { get; set; }
    }
}
