/*
 * Holds the Task-returning delegate type for prescription map change events.
 */
namespace Solriren.Domain.Mapping.Prescription;

public static class PrescriptionMapEventHandler
{
    public delegate Task PrescriptionMapChangeHandler(object sender, PrescriptionMapChangedArgs args);
}
