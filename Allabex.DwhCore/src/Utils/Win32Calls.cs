using System;
using System.Runtime.InteropServices;

namespace callRPCRT4
{
    /// <summary>
    /// Вызовы rpcrt4.dll
    /// </summary>
    public static class Win32Calls
    {
        /// <summary>
        /// Создаёт последовательный GUID, в последних байтах которого лежит MAC-адрес сетевой карты
        /// (Utils.GetComputerID)
        /// </summary>
        [DllImport("rpcrt4.dll", SetLastError = true)]
        public static extern int UuidCreateSequential(ref Guid guid);
    }
}
