/*
 * Holds errors keyed by string, starting as an empty dictionary.
 */
using Solriren.Domain.Gateway.Messages;
using Solriren.Shared.Models;

namespace Solriren.Domain.Gateway.Models
{
    public class ErrorState
    {
        public Dictionary<string, Error> Errors { get; set; } = new Dictionary<string, Error>();
    }
}
