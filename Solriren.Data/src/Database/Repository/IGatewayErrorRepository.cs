/*
 * Declares one synchronous method that returns gateway errors.
 */
using Solriren.Shared.Models;

namespace Solriren.Data.Database.Repository;

public interface IGatewayErrorRepository
{
    IEnumerable<GatewayError> GetGatewayErrors();
}
