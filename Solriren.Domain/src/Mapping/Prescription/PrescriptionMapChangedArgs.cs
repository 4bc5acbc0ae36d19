/*
 * Event argument that wraps the changed prescription map, so handlers receive it as one object;
 * the map stays settable after construction.
 */
namespace Solriren.Domain.Mapping.Prescription
{
    using Solriren.Shared.Attributes;
    using Solriren.Shared.Models.Mapping.Boundaries;

    [UnitTestCoverageExclude("Deferred for expediency")]
    public class PrescriptionMapChangedArgs
    {
        public PrescriptionMapChangedArgs(PrescriptionMap prescriptionMap)
        {
            this.PrescriptionMap = prescriptionMap;
        }

        public PrescriptionMap PrescriptionMap { get; set; }
    }
}
