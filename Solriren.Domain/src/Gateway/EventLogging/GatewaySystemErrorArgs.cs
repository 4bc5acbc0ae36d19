/*
 * Event arguments that wrap one gateway Error, set at construction and still settable afterwards.
 */
using Solriren.Shared.Models;

namespace Solriren.Domain.Gateway.EventLogging
{
    public class GatewaySystemErrorArgs : EventArgs
    {
        public Error GatewaySystemError { get; set; }
        public GatewaySystemErrorArgs(Error error)
        {
            GatewaySystemError = error;
        }
    }
}
