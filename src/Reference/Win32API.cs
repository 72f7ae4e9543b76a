using System;
using System.Runtime.InteropServices;

namespace CyvoNix.Reference
{
    public class Win32API
    {
        /// <summary>
        /// The C runtime's memcpy; count is a size_t, 64 bits on the x64 build.
        /// </summary>
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* memcpy(void* dest, void* src, ulong count);

        [Flags]
        public enum ExecutionFlag : uint
        {
            System      = 0x00000001,   // ES_SYSTEM_REQUIRED
            Display     = 0x00000002,   // ES_DISPLAY_REQUIRED
            Continuous  = 0x80000000    // ES_CONTINUOUS
        }

        /// <summary>
        /// Returns the thread's previous execution state. Imported as "kernel32", not
        /// "kernel32.dll", which Mono maps to its own internals.
        /// </summary>
        [DllImport("kernel32")]
        public static extern ExecutionFlag SetThreadExecutionState(ExecutionFlag flags);
    }
}
