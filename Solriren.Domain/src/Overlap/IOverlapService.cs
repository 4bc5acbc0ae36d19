/*
 * Declares a cancellable overlap run that reports completed cycles through an awaitable event.
 */
namespace Solriren.Domain.Overlap;

public interface IOverlapService
{
    event OverlapEventHandlers.OverlapCycleCompleteHandler OverlapCycleComplete;

    Task Run(CancellationToken cancellationToken);
}

public static class OverlapEventHandlers
{
    public delegate Task OverlapCycleCompleteHandler(object sender, OverlapCycleCompleteArgs e);
}
