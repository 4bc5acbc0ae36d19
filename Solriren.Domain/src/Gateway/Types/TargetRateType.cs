/*
 * Three target rate kinds with implicit values 0, 1 and 2.
 */
namespace Solriren.Domain.Gateway.Types
{
    public enum TargetRateType
    {
        Target0,
        Target1,
        PrescriptionTarget

    }
}
