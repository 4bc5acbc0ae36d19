namespace Solriren.Domain.Overlap;

public class OverlapServiceSettings
{
	/// <summary>
	/// When true, overlap distances are calculated with respect to each nozzle, rather than using the greatest overlap distance
	/// for all nozzles in the boom.
	/// </summary>
	public bool EnableSeparableOverlapDistances { get; set; }
}
