using System;
using System.Runtime.InteropServices;

namespace CyvoNix.Reference
{
    /// <summary>
    /// The bridge to the BIOS's WMI-ACPI method in WMIACPI.dll: an argument block and a payload
    /// are copied in, the method is called, and both are copied back out.
    /// </summary>
    public unsafe class WMIAPI
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WMIACPI_ARG_Struct
        {
            public UInt16 MainFunc;
            public UInt16 SubFunc;
        }

        /// <summary>
        /// The arguments of function 102; it follows WMIACPI_ARG_Struct in the argument block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WMIACPI_Fun66_Struct
        {
            public UInt16 FSFN;     // function number
            public UInt16 FSTA;     // status in and out
            public UInt32 FADR;     // flash address
            public UInt16 FSIZ;     // size
        }

        [DllImport("WMIACPI.dll")]
        public static extern void WMIACPI_Set_WARG(byte* arg, uint size);

        [DllImport("WMIACPI.dll")]
        public static extern void WMIACPI_Get_WARG(byte* arg, uint size);

        [DllImport("WMIACPI.dll")]
        public static extern void WMIACPI_Set_WPLD(byte* payload, uint size);

        [DllImport("WMIACPI.dll")]
        public static extern void WMIACPI_Get_WPLD(byte* payload, uint size);

        [DllImport("WMIACPI.dll")]
        public static extern void WMIACPI_Call_Method();

        [DllImport("WMIACPI.dll")]
        static extern void WMIACPI_Read_Mem(uint address, byte* buffer, uint length);

        /// <summary>
        /// Reads length bytes of physical memory at address into buffer.
        /// </summary>
        public void ReadMem_n(uint address, byte* buffer, uint length)
        {
            WMIACPI_Read_Mem(address, buffer, length);
        }
    }
}
