/*
 * Spin lock over a shared int flag. Acquire loops until it atomically swaps 0 to 1, and Release
 * writes 0 back.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace VelroLor.Framework.Application
{
    [SuppressMessage("ReSharper", "UnusedType.Global")]
    [SuppressMessage("ReSharper", "RedundantAssignment")]
    public class SimpleLock
    {
        public static void Acquire(ref int locked)
        {
            while (Interlocked.CompareExchange(ref locked, 1, 0) != 0)
            {
                Thread.SpinWait(1);
            }
        }

        public static void Release(out int locked)
        {
            locked = 0;
        }
    }
}
