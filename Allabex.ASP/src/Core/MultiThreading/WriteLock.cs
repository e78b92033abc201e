/*
 * Holds a write lock from construction until Dispose, so a using block releases it even if the
 * block throws.
 */
using System;
using System.Threading;

namespace Allabex.ASP.Core.MultiThreading
{
    /// <summary>
    /// Блокировка записи на время жизни объекта (using).
    /// </summary>
    public sealed class WriteLock : IDisposable
    {
        private ReaderWriterLockSlim locker;

        public WriteLock(ReaderWriterLockSlim locker)
        {
            locker.EnterWriteLock();
            this.locker = locker;
        }

        public void Dispose()
        {
            if (locker != null)
            {
                locker.ExitWriteLock();
                // Cleared so a repeated Dispose exits nothing.
                locker = null;
            }
        }
    }
}
