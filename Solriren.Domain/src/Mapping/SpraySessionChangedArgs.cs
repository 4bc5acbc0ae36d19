/*
 * Holds the spray session that a change refers to, set by the constructor and replaceable through
 * its setter.
 */
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;

namespace Solriren.Domain.Mapping
{
    [UnitTestCoverageExclude("Deferred for expediency")]
    public class SpraySessionChangedArgs
    {
        public SpraySessionChangedArgs(SpraySession session)
        {
            SpraySession = session;
        }

        public SpraySession SpraySession { get; set; }
    }
}
