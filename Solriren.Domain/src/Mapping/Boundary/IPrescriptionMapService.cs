/*
 * Declares loading a prescription map by path and reading the current one, with an event when it
 * changes.
 */
using Solriren.Domain.Mapping.Prescription;
using Solriren.Shared.Models.Mapping.Boundaries;

namespace Solriren.Domain.Mapping.Boundary;

public interface IPrescriptionMapService
{
    event PrescriptionMapEventHandler.PrescriptionMapChangeHandler CurrentPrescriptionMapChanged;

    Task<PrescriptionMap> GetPrescriptionMapAsync(string path);

    PrescriptionMap GetCurrentPrescriptionMap();
}
