/*
 * Defines an empty marker attribute and a read-only pairing of a ushort tag id with a property
 * name.
 */
using System;

namespace Solriren.Domain.Gateway.Messages
{
    public class LocalTag : Attribute
    {
        public LocalTag()
        {
        }
    }
    public class TagIdAndPropName
    {
        public TagIdAndPropName(ushort id, string propname)
        {
            Id = id;
            PropName = propname;
        }

        public ushort Id { get; }
        public string PropName { get; }
    }
}
