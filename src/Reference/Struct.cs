using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


namespace CyvoNix.Reference
{
    /// <summary>
    /// Byte layouts of the firmware and flash-tool headers. Pack = 1 removes padding so each field
    /// sits at its offset in the image; reordering or resizing one field shifts every later one.
    /// </summary>
    public class Struct
    {

        public Struct()
        {
        }

        /// <summary>
        /// Flash tool : PIAFlashTool.exe Struct
        /// </summary>
        /// Reserved struct
        /// if not plus offset "Reserved" could not be read .
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BIOSInfomationStructure
        {
            /// <summary>
            /// The fields are private, so values come out only through marshalling; the packed size
            /// is 9 bytes, with BIOSCheckSum at offset 5.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            byte[] BISignature;    // "$BIN" ,return DWord = 0x4E494224
            byte Version;          // x0 or x1
            UInt32 BIOSCheckSum;   // all bios .
        }

        /// <summary>
        /// 68 bytes packed. The byte[] members make this a managed type: it cannot be cast from a
        /// pointer and has to go through Marshal with a buffer of that size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BiosSignatureStruct
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            byte[] Signature;               //"$VBIOS"
            byte MinorRevision;
            byte MajorRevision;
            UInt16 TotalLength;
            UInt16 BiosImageOffset;
            UInt32 BiosImageSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            byte[] Reserved;
            UInt16 BiosCodeNameOffset;        // string only can find in text code name maby more than 2 
            byte ProjectCount;
            /// <summary>
            /// Starts at odd offset 19; without Pack = 1, padding would move it and every field
            /// after it.
            /// </summary>
            UInt16 ProjectListOffset;               // project code list
            byte DeviceCount;
            UInt16 DeviceListOffset;                // HWID list for X200/X201/X202
            byte BiosBuildDay;                // build Date
            byte BiosBuildMonth;
            UInt16 BiosBuildYear;
            UInt16 RevisionStrOffset;             // Bios  Revision donot have this offset always zero
            UInt16 PatchCodeOffset;
            UInt32 EncryptionKey;
            UInt32 BBStartOffset;
            UInt32 BBSize;
            UInt32 BBChecksumOffset;
            UInt32 BBChecksum;
            UInt32 ModuleListHeadOffset;
            UInt32 ModuleChecksum;     // CRC 32
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            byte[] ModuleNoChecksumList; // Module List ,depend from project
        }

        #region === Generic Structure ===
        /// <summary>
        /// 28 bytes packed; FlashSmiTable sits at offset 8, right after the 4 + 3 + 1 leading
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EXTFStruct
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] EXTFSignature;      // '$EXTF'
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] ExTFFuncEntry;        // MOV EAX, EXTFSignature; RET (Enry at F000E000)
            public byte EXTFRev;
            public UInt16 FlashSmiTable;        // FFFFh if no SMI Table
            public UInt32 EXTF32FuncEntry;      // Index for 32-bit function entries
            public UInt32 ModelNameStrPtr;      // C String for system model name, e.g. "NBT"
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] ModelName;
        }

        /// <summary>
        /// No StructLayout, so the default sequential layout applies; these fields need no padding
        /// anyway: the three offsets sit at 10, 12 and 14, and the three 40-byte arrays start at
        /// 16, 136 bytes in all.
        /// </summary>
        public struct BIOSInfoStruct
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] BIOSInfoSignature; // '$BIOSINFO'
            public byte BIOSInfoRev;
            public byte Reserved;
            public UInt16 BIOSRevOffset; // Offset of Bios Revision String
            public UInt16 BIOSDateOffset;        // Offset of BIOS build date string
            public UInt16 BIOSCoreRevOffset; // Offset of Core Revision String
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public byte[] BIOSRev;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public byte[] BIOSDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public byte[] BIOSCoreRev;
        }

        /// <summary>
        /// Every field is a plain number, so this can be read through a pointer cast; 68 bytes
        /// packed, EDABs1 at offset 28.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct MyBBStruct
        {
            public UInt32 MyBBSignature;         // '$_BB'
            public UInt16 LegacyDBGRPhase0Entry;  // B2 a7
            public UInt16 LegacyDBGRPhase1Entry;
            public UInt16 LegacyDBGRPhase0RetAddr;
            public UInt16 LegacyMyBBSegment;
            public UInt32 BriveriaCheckSum;
            public UInt32 BB_BaseMyBBRev;
            public UInt32 BB_Size;              // Size of BIOS Module
            public UInt32 NumEDAB;
            /// <summary>
            /// Each of the five 8-byte slots is the size of one EDABStruct.
            /// </summary>
            public UInt64 EDABs1;
            public UInt64 EDABs2;
            public UInt64 EDABs3;
            public UInt64 EDABs4;
            public UInt64 EDABs5;
        }
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct EDABStruct
        {
            public UInt32 EDAB_Addr;
            public UInt32 EDAB_Len;     // if offset EDAB is a module(ex: 4K0) , after 20 bit is the checksum
        }
        /// <summary>
        /// 32 bytes with no managed members, which is what lets HelpForm cast a byte pointer to it;
        /// the field order must match the signature block byte for byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct FlashToolSignatureStruct
        {
            public uint Signature;
            public ushort StructLength;
            public byte StructMinor;
            public byte StructMajor;
            public uint IDNumber;
            public byte MinorRevision;
            public byte MajorRevision;
            public byte Day;
            public byte Month;
            public ushort Year;
            public uint RequestFlag;
            public ushort Reservedt;
            public uint Reservedu;
            public uint Reservedd;
        }
        #endregion
    }
}
