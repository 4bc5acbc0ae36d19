using Solriren.Shared.Attributes;
using AutoMapper;

namespace Solriren.Data.Mappers
{
    /// <summary>
    /// AutoMapper profile named "Solriren.Data" with no maps.
    /// </summary>
    [UnitTestCoverageExclude("Not worth the effort to test abstract class setup")]
    public class DataProfile : Profile
    {
        public DataProfile() : base("Solriren.Data")
        {
        }
    }
}
