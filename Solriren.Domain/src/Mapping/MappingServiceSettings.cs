/*
 * Options for MappingService. TweenDelay is read once at construction and returned by
 * GetTweenDelay.
 */
using Solriren.Shared.Attributes;

namespace Solriren.Domain.Mapping;

[UnitTestCoverageExclude("Deferred for expediency.")]
public class MappingServiceSettings
{
    public int TweenDelay { get; set; }
}
