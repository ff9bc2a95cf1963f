/*
 * Holds process-wide timer settings: an enabled flag that is read and written only through async
 * accessors serialized by a one-slot semaphore, plus a public delay timestamp.
 */
namespace MimeTor.Helpers;

internal static class Statics
{
    private static bool _TimersEnabled = true;
    private static SemaphoreSlim sem = new(1, 1);

    /// <summary>
    /// Unlike the flag, this timestamp is not guarded by the semaphore.
    /// </summary>
    public static DateTime TimersDelay = DateTime.Now;

    static public async Task<bool> TimersEnabledGet()
    {
        await sem.WaitAsync();
        Thread.MemoryBarrier();
        var ret = _TimersEnabled;
        Thread.MemoryBarrier();
        sem.Release();
        return ret;
    }

    static public async Task TimerEnabledSet(bool enable)
    {
        await sem.WaitAsync();
        Thread.MemoryBarrier();
        _TimersEnabled = enable;
        Thread.MemoryBarrier();
        sem.Release();
    }
}
