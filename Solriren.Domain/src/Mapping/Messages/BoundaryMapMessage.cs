/*
 * Builds a mapping message tagged "boundary-map" whose payload is an anonymous object carrying
 * only the given boundary map path.
 */
namespace Solriren.Domain.Mapping.Messages
{
    using Solriren.Shared.Attributes;

    [UnitTestCoverageExclude("Deferring until Jordan Pryce can spend time")]
    public class BoundaryMapMessage: MappingMessage
    {
        public BoundaryMapMessage(string path)
        {
            this.Type = "boundary-map";
            this.Message = new
            {
                Path = path,
            };
        }
    }
}
