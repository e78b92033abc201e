/*
 * Builds reader/writer locks that allow recursion, so a thread already holding one may enter it
 * again.
 */
using System.Threading;

namespace Allabex.ASP.Core.MultiThreading
{
    /// <summary>
    /// Создает блокировки чтения/записи.
    /// </summary>
    public static class LockerFactory
    {
        public static ReaderWriterLockSlim CreateLocker()
        {
            return new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        }
    }
}
