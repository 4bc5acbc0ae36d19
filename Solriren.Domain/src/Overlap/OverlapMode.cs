namespace Solriren.Domain.Overlap;

/// <summary>
/// Values of the hub's OverlapComp setting.
/// </summary>
public static class OverlapMode
{
    public const byte Disabled = 0;
}
