namespace Solriren.Tests;

public static class Eventually
{
    /// <summary>
    /// Waits until the condition holds, for at most 20 seconds.
    /// </summary>
    public static async Task True(Func<Task<bool>> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!await condition())
        {
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException();
            }

            await Task.Delay(20);
        }
    }
}
