using Solriren.Shared.Attributes;

namespace Solriren.Domain.Mapping;

[UnitTestCoverageExclude("Defered for expedency.")]
public class MappingServiceSettings
{
    /// <summary>
    /// Value handed unchanged to callers through GetTweenDelay.
    /// </summary>
    public int TweenDelay { get; set; }
}
