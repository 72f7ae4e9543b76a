using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CyvoNix.Reference;

namespace CyvoNix.Header
{
    /// <summary>
    /// The program's shared state: the flash tool's signature, the WMI payload block, the image
    /// being flashed and what was read from it, and the debug and image-information boxes.
    /// </summary>
    public unsafe class GlobalVar
    {
        /// <summary>
        /// The flash tool's own Struct.FlashToolSignatureStruct: StructLength 32, Minor Revision 3,
        /// Major Revision 1, built 2015/07/13; every other field zero.
        /// </summary>
        public byte[] FTStructure = new byte[32]
        {
            0x00, 0x00, 0x00, 0x00,     // Signature
            0x20, 0x00,                 // StructLength
            0x00, 0x00,                 // StructMinor, StructMajor
            0x00, 0x00, 0x00, 0x00,     // IDNumber
            0x03, 0x01,                 // MinorRevision, MajorRevision
            0x0D, 0x07, 0xDF, 0x07,     // Day, Month, Year
            0x00, 0x00, 0x00, 0x00,     // RequestFlag
            0x00, 0x00,                 // Reservedt
            0x00, 0x00, 0x00, 0x00,     // Reservedu
            0x00, 0x00, 0x00, 0x00      // Reservedd
        };

        public byte* payload = (byte*)Marshal.AllocHGlobal(4096).ToPointer();
        public WMIAPI wmi = new WMIAPI();

        public bool rootPassWord;
        public byte[] biosImgData;
        public byte[] BIStructure = new byte[Marshal.SizeOf(typeof(Struct.BIOSInfomationStructure))];
        public byte[] Image_BIOSInfoBuf = new byte[Marshal.SizeOf(typeof(Struct.BIOSInfoStruct))];
        public Struct.BIOSInfoStruct ImgBiosInfo;
        public Struct.MyBBStruct* localMyBB;
        public Struct.MyBBStruct* ImgMyBB;
        public byte* local_MyBBBuf;
        public byte* Image_MyBBBuf;
        public String imgVersion;
        public String imgDate;
        public String imgName;
        public ulong Image_BIOSInfo_Linear_Start;
        public ulong Image_BIOSInfo_Linear_End;
        public ulong Image_MyBB_Linear_End;

        public RichTextBox dbBox = new RichTextBox();
        public RichTextBox imgBox = new RichTextBox();

        public void dbBoxTextShow(String title, String text)
        {
            dbBox.AppendText(title + " " + text + "\n");
        }

        public void imgBoxTextShow(String title, String text)
        {
            imgBox.AppendText(title + " " + text + "\n");
        }
    }
}
