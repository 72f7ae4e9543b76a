/*
 * Drives a firmware update through an ACPI method reached over WMI. Each flash call fills one
 * shared 256-byte unmanaged argument block (main function 102, subfunction 1, then a
 * function-specific record right after it), pushes it and an optional payload, invokes the method
 * and reads the block back so FSTA carries the status. The parsers copy the image's MyBB header,
 * its EDAB block table and its BIOS info strings into state on the shared GlobalVar.
 * ReserveBlockBeforeFlash and the checksum code then read that state: ImgMyBB and Image_MyBBBuf
 * are filled by GetImageMyBBInformation. aflashExit and the sleep helpers end the run and keep the
 * machine awake during it.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Drawing.Printing;
using System.Runtime.ExceptionServices;

namespace CyvoNix.Source
{
    /// <summary>
    /// Holds no flash state of its own beyond the argument block; everything parsed is written to
    /// the GlobalVar passed in, so other users of that object see the results.
    /// </summary>
    public class UpdateBIOS
    {
        /// <summary>
        /// Points at the start of the 256-byte block; the function-specific record is reached as
        /// ArgStruct + 1, which is one whole ARG struct further on, so both must fit in 256 bytes.
        /// </summary>
        private unsafe CyvoNix.Reference.WMIAPI.WMIACPI_ARG_Struct* ArgStruct;
        private Reference.WMIAPI wmi;
        private Header.GlobalVar gVar;
        public unsafe byte* payloadg { get; set; }

        /// <summary>
        /// Allocates the argument block once; every flash call below reuses and overwrites it, so
        /// calls must not overlap.
        /// </summary>
        public unsafe UpdateBIOS(Header.GlobalVar gVar)
        {
            this.gVar   = gVar;
            wmi         = gVar.wmi;
            ArgStruct   = (Reference.WMIAPI.WMIACPI_ARG_Struct*)Marshal.AllocHGlobal(256).ToPointer();
        }

        /// <summary>
        /// Runs wpeutil with the given arguments and reads all of its output, so the child never
        /// stalls on a full pipe; no shell is used, so the tool must be on the search path.
        /// </summary>
        public void wpeutil(String command)
        {
            ProcessStartInfo psi = new ProcessStartInfo("wpeutil", command);
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;

            using (Process process = Process.Start(psi))
                process.StandardOutput.ReadToEnd();
        }

        /// <summary>
        /// Collapses each run of identical adjacent characters to one, e.g. "aabccc" becomes "abc";
        /// an empty string gives an empty string.
        /// </summary>
        private String needlessSymbolHandler(String str)
        {
            String temp = "";

            for (int j = 0; j < str.Length; ++j)
            {
                // A character is kept only when it is the last one or differs from the one after
                // it, so the last of each run survives.
                if ((j + 1) >= str.Length || ((str[j]) != (str[j + 1])))
                {
                    temp += (str[j]);
                }

            }

            return temp;
        }

        /// <summary>
        /// Writes an ASCII uppercase copy into res with a zero byte after it, so res needs
        /// str.Length + 1 bytes; only a to z are changed, and other characters are cut to their low
        /// byte.
        /// </summary>
        unsafe private void LowerToUpperCase(String str, byte* res)
        {
            for (int i = 0; i < str.Length; ++i)
            {
                if ((str[i] >= 'a') && (str[i] <= 'z'))
                    res[i] = (byte)(str[i] - 'a' + 'A');
                else
                    res[i] = (byte)str[i];

                // Each pass writes the terminator one byte ahead; the next pass overwrites it, so
                // only the final one remains. An empty string writes nothing.
                res[i + 1] = 0;
            }
        }

        /// <summary>
        /// Sends function 128 with a 4096-byte payload whose first byte is 0xFF and whose second
        /// byte reports the outcome (0 for success, 1 for failure), then reads both payload and
        /// arguments back.
        /// </summary>
        unsafe private bool Flash_ASL_Initial2End(bool success)
        {
            Reference.WMIAPI.WMIACPI_Fun66_Struct* ArgFun66 = (Reference.WMIAPI.WMIACPI_Fun66_Struct*)(ArgStruct + 1);

            (*ArgStruct).MainFunc = 102;
            (*ArgStruct).SubFunc = 1;
            (*ArgFun66).FSFN = 128;   // Initial2 and End
            (*ArgFun66).FSTA = 0;
            *(gVar.payload) = 0xFF;
            // The payload read back here is what Flash_ASL_Initial2_CheckErrorStr later inspects.
            if (success)
                *(gVar.payload + 1) = 0x00;
            else
                *(gVar.payload + 1) = 0x01;
            Reference.WMIAPI.WMIACPI_Set_WARG((byte*)ArgStruct, 256);
            Reference.WMIAPI.WMIACPI_Set_WPLD(gVar.payload, 4096);
            Reference.WMIAPI.WMIACPI_Call_Method();
            Reference.WMIAPI.WMIACPI_Get_WPLD(gVar.payload, 4096);
            Reference.WMIAPI.WMIACPI_Get_WARG((byte*)ArgStruct, 256);

            // Here an FSTA of zero is treated as the failure case, the opposite of the
            // secure-flash calls, where zero means OK.
            if ((*ArgFun66).FSTA == 0) // Process occurring error
            {
                MessageBox.Show("Process occurring error...(Maybe some data will lose.)");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the 16-bit code at byte 12 of the shared payload, so it is only meaningful after a
        /// call that read the payload back; 0 maps to null, 1 to 3 to fixed messages, anything else
        /// to a generic one.
        /// </summary>
        unsafe public String Flash_ASL_Initial2_CheckErrorStr()
        {
            UInt16 SFBB = *((UInt16*)(gVar.payload + 12));

            if (SFBB == 0x00000000)
                return null;
            else if (SFBB == 0x00000001)
                return "BIOS CheckSum Error";
            else if (SFBB == 0x00000002)
                return "BIOS Version doesn't support";
            else if (SFBB == 0x00000003)
                return "Data Structure is incompatible";
            else
                return "Other ERROR!!";   // Process occurring error

        }

        /// <summary>
        /// Sends function 131 with FSTA 2 and no payload; an FSTA of zero coming back means the
        /// secure flash path is available.
        /// </summary>
        unsafe private bool Flash_ASL_SecureFlash_Check()
        {
            Reference.WMIAPI.WMIACPI_Fun66_Struct* ArgFun66 = (Reference.WMIAPI.WMIACPI_Fun66_Struct*)(ArgStruct + 1);

            (*ArgStruct).MainFunc   = 102;
            (*ArgStruct).SubFunc    = 1;
            (*ArgFun66).FSFN        = 131;   // Secure Flash
            (*ArgFun66).FSTA        = 2;
            Reference.WMIAPI.WMIACPI_Set_WARG((byte*)ArgStruct, 256);
            Reference.WMIAPI.WMIACPI_Call_Method();
            Reference.WMIAPI.WMIACPI_Get_WARG((byte*)ArgStruct, 256);

            if ((*ArgFun66).FSTA == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends function 131 with FSTA 1 plus an address and a size; FSIZ is 16 bits, so one call
        /// carries at most 65535 bytes.
        /// </summary>
        unsafe private bool Flash_ASL_SecureFlash_Update(uint FADR, UInt16 FSIZ, byte* img)
        {
            Reference.WMIAPI.WMIACPI_Fun66_Struct* ArgFun66 = (Reference.WMIAPI.WMIACPI_Fun66_Struct*)(ArgStruct + 1);

            (*ArgStruct).MainFunc = 102;
            (*ArgStruct).SubFunc = 1;
            (*ArgFun66).FSFN = 131;   // Secure Flash
            (*ArgFun66).FSTA = 1;
            (*ArgFun66).FADR = FADR;
            (*ArgFun66).FSIZ = FSIZ;
            Reference.WMIAPI.WMIACPI_Set_WARG((byte*)ArgStruct, 256);
            // The payload is pushed only when there is both a size and a buffer, so a zero size
            // sends the arguments alone.
            if ((FSIZ != 0) && (img != null))
                Reference.WMIAPI.WMIACPI_Set_WPLD(img, FSIZ);
            Reference.WMIAPI.WMIACPI_Call_Method();
            Reference.WMIAPI.WMIACPI_Get_WARG((byte*)ArgStruct, 256);

            if ((*ArgFun66).FSTA == 0) // Return OK
            {
                return true;
            }
            else // Process occurring error
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the local EDAB table, which starts 28 bytes into the local MyBB buffer, and
        /// returns how many bytes remain from checkAddress to the end of the first block containing
        /// it. For a block at 0x1000 with length 0x200 and address 0x1100 it returns 0x100. Zero
        /// means no block contains the address.
        /// </summary>
        unsafe private uint CheckAddrInReserveBlock(uint checkAddress)
        {
            uint length = (*gVar.localMyBB).NumEDAB;
            uint i;

            gVar.dbBoxTextShow("NumEDAB", length + "");
            for (i = 0; i < length; ++i)
            {
                CyvoNix.Reference.Struct.EDABStruct* localEDAB = (CyvoNix.Reference.Struct.EDABStruct*)(gVar.local_MyBBBuf + 28 + i * Marshal.SizeOf(typeof(CyvoNix.Reference.Struct.EDABStruct)));
                uint tEDABAddr = (*localEDAB).EDAB_Addr;
                uint tEDABLen = (*localEDAB).EDAB_Len;

                if ((checkAddress >= tEDABAddr) && (checkAddress < (tEDABAddr + tEDABLen)))
                    return (tEDABAddr + tEDABLen - checkAddress);
            }

            gVar.dbBoxTextShow("Note(CheckAddrInReserveBlock) : ", "Not in here!!");
            return 0;
        }

        /// <summary>
        /// Copies the live contents of each reserved block into the image buffer before it is
        /// written, so those areas keep their current data. Only indexes present in both tables are
        /// handled, and each copy takes the shorter of the two lengths.
        /// </summary>
        unsafe private void ReserveBlockBeforeFlash(uint ROMStart, uint DeltaSize)
        {
            #region "ReserveBlockBeforeFlash"
            uint localNumEDAB   = (*gVar.localMyBB).NumEDAB;
            uint imageNumEDAB   = (*gVar.ImgMyBB).NumEDAB;
            uint index;
            gVar.dbBoxTextShow("NumEDAB1", localNumEDAB + "");
            gVar.dbBoxTextShow("NumEDAB2", imageNumEDAB + "");
            for (index = 0; index < localNumEDAB && index < imageNumEDAB; ++index)
            {
                CyvoNix.Reference.Struct.EDABStruct* imageEDAB = (CyvoNix.Reference.Struct.EDABStruct*)(gVar.Image_MyBBBuf + 28 + index * Marshal.SizeOf(typeof(CyvoNix.Reference.Struct.EDABStruct)));
                CyvoNix.Reference.Struct.EDABStruct* localEDAB = (CyvoNix.Reference.Struct.EDABStruct*)(gVar.local_MyBBBuf + 28 + index * Marshal.SizeOf(typeof(CyvoNix.Reference.Struct.EDABStruct)));
                uint tEDABAddr  = (*localEDAB).EDAB_Addr;
                uint iEDABAddr  = (*imageEDAB).EDAB_Addr;
                uint tEDABLen   = (*localEDAB).EDAB_Len;
                uint iEDABLen   = (*imageEDAB).EDAB_Len;
                uint tmpSize    = (tEDABLen < iEDABLen) ? tEDABLen : iEDABLen;
                uint idx;

                // Pinning the image array keeps the raw pointer valid while memory reads write
                // into it.
                fixed (byte* BIOStmpBuf = gVar.biosImgData)
                    for (idx = 0; idx < tmpSize; idx += 4096)
                    {
                        // Maps the image's block address to a buffer offset, e.g. ROMStart
                        // 0xFF000000, DeltaSize 0, block 0xFF010000 gives offset 0x10000; the live
                        // data is read from the local block's address.
                        byte* bufferPtr = BIOStmpBuf + DeltaSize + iEDABAddr - ROMStart;

                        // Reads in 4096-byte chunks with a shorter final one, e.g. 0x2800 bytes go
                        // as 4096, 4096 and 2048.
                        if ((tmpSize - idx) > 4096)
                            gVar.wmi.ReadMem_n(tEDABAddr + idx, bufferPtr + idx, 4096);
                        else
                            gVar.wmi.ReadMem_n(tEDABAddr + idx, bufferPtr + idx, tmpSize - idx);
                    }
            }
            #endregion
            gVar.dbBoxTextShow("Note : ", "ReserveBlockBeforeFlash end!!");
        }

        /// <summary>
        /// Copies the BIOS info structure found at LinearAddr and reads three zero-terminated
        /// strings at offsets it gives: revision, build date and core revision. Each is copied byte
        /// by byte into the matching array, and the first two also go to the display and to
        /// imgVersion and imgDate.
        /// </summary>
        unsafe private void GetImageBIOSInfoInformation(byte* LinearAddr)
        {
            gVar.dbBoxTextShow("Note : ", "GetImageBIOSInfoInformation start!");

            #region "Read BIOS_Image BIOSInfo"
            String file_Ver         = "";
            uint i;
            byte tmp;

            fixed (byte* tempptr = gVar.Image_BIOSInfoBuf)
            {
                Reference.Win32API.memcpy(tempptr, LinearAddr, (uint)Marshal.SizeOf(typeof(CyvoNix.Reference.Struct.BIOSInfoStruct)));

                gVar.ImgBiosInfo = (CyvoNix.Reference.Struct.BIOSInfoStruct)Marshal.PtrToStructure((IntPtr)tempptr, typeof(CyvoNix.Reference.Struct.BIOSInfoStruct));

                // Stops only at a zero byte; nothing limits the length, so the string must end
                // within the array it is copied into.
                for (i = 0; true; ++i)
                {
                    tmp = LinearAddr[gVar.ImgBiosInfo.BIOSRevOffset + i];
                    if (tmp != 0x0)
                    {
                        file_Ver += (char)(tmp);
                        gVar.ImgBiosInfo.BIOSRev[i] = tmp;
                    }
                    else
                    {
                        gVar.ImgBiosInfo.BIOSRev[i] = 0x00;
                        break;
                    }
                }

                gVar.imgBoxTextShow("BIOS Revision", file_Ver);
                gVar.imgVersion = file_Ver;
                file_Ver = "";

                for (i = 0; true; ++i)
                {
                    tmp = LinearAddr[gVar.ImgBiosInfo.BIOSDateOffset + i];
                    if (tmp != 0x0)
                    {
                        file_Ver += (char)(tmp);
                        gVar.ImgBiosInfo.BIOSDate[i] = tmp;
                    }
                    else
                    {
                        gVar.ImgBiosInfo.BIOSDate[i] = 0x00;
                        break;
                    }
                }

                gVar.imgBoxTextShow("BIOS Core Built Date", file_Ver);
                gVar.imgDate = file_Ver;
                file_Ver = "";

                for (i = 0; true; ++i)
                {
                    tmp = LinearAddr[gVar.ImgBiosInfo.BIOSCoreRevOffset + i];
                    if (tmp != 0x0)
                    {
                        file_Ver += (char)(tmp);
                        gVar.ImgBiosInfo.BIOSCoreRev[i] = tmp;
                    }
                    else
                    {
                        gVar.ImgBiosInfo.BIOSCoreRev[i] = 0x00;
                        break;
                    }
                }
            }

            gVar.Image_BIOSInfo_Linear_Start = (ulong)LinearAddr;
            // After the last loop i is the index of the core revision's terminator, so i + 1
            // counts the string including it and the end lands just past it.
            gVar.Image_BIOSInfo_Linear_End = (ulong)LinearAddr + gVar.ImgBiosInfo.BIOSCoreRevOffset + (i + 1);

            // The low byte of BB_BaseMyBBRev is a revision; for revision 3 the end is moved past
            // the first 0x55AA word found within 1000 bytes. That word is read little-endian, so
            // the bytes are AA then 55. If none is found, i is 1000 and the end moves 1002.
            if (((*gVar.ImgMyBB).BB_BaseMyBBRev & 0xFF) == 0x03)
            {
                gVar.dbBoxTextShow("BB_BaseMyBBRev 0x03 comming !", "");
                for (i = 0; i < 1000; ++i)
                {
                    UInt16 marker = *(UInt16*)((byte*)gVar.Image_BIOSInfo_Linear_End + i);
                    if (marker == (0x55AA))
                    {
                        break;
                    }
                }

                gVar.Image_BIOSInfo_Linear_End += (i + 2);
            }
            #endregion

            #region "Rewrite BI structure"
            if (((*gVar.ImgMyBB).BB_BaseMyBBRev & 0xFF) == 0x03)
            {
                gVar.dbBoxTextShow("BB_BaseMyBBRev 0x03 comming !", "");
                fixed (byte* tmpBIStructurePtr = gVar.BIStructure)
                {
                    // Stores the byte sum of the whole image as a 32-bit value at byte 5 of the BI
                    // structure.
                    uint* BIOSCheckSum      = (uint*)(tmpBIStructurePtr + 5);
                    *BIOSCheckSum = this.CalculateCheckSum(gVar.biosImgData, (uint)gVar.biosImgData.Length);
                }
            }
            #endregion
            gVar.dbBoxTextShow("Note : ", "GetImageBIOSInfoInformation end!");
        }

        /// <summary>
        /// Copies the image's MyBB header, EDAB table and name into a 300-byte unmanaged buffer and
        /// points ImgMyBB at it; the table starts at byte 28 and the name follows it.
        /// </summary>
        unsafe private void GetImageMyBBInformation(byte* LinearAddr)
        {
            gVar.dbBoxTextShow("Note : ", "Get Image MyBB Information start!");
            #region "Read BIOS_Image MyBB"
            int j;
            String fileImg      = "";
            const int myBBBufSize = 300;

            gVar.Image_MyBBBuf = (byte*)Marshal.AllocHGlobal(myBBBufSize).ToPointer();

            Reference.Win32API.memcpy(gVar.Image_MyBBBuf, LinearAddr, 64);

            gVar.ImgMyBB = (CyvoNix.Reference.Struct.MyBBStruct*)gVar.Image_MyBBBuf;

            uint edabSize = (uint)Marshal.SizeOf(typeof(CyvoNix.Reference.Struct.EDABStruct));
            // Rejects tables that would overrun the buffer; with 8-byte entries the limit is (300
            // - 28) / 8 = 34 entries.
            if ((*gVar.ImgMyBB).NumEDAB > (uint)(myBBBufSize - 28) / edabSize)
            {
                // aflashExit ends the process unless rootPassWord is set; in that case the return
                // here leaves the buffer only partly filled.
                aflashExit("Image MyBB NumEDAB out of range!!");
                return;
            }
            #endregion

            #region "Read MyBB allocated memory"
            Reference.Win32API.memcpy(gVar.Image_MyBBBuf + 28, LinearAddr + 28, (uint)((*gVar.ImgMyBB).NumEDAB * Marshal.SizeOf(typeof(CyvoNix.Reference.Struct.EDABStruct))));
            #endregion

            #region "Read MyBB Image Name"
            byte* namePtr       = gVar.Image_MyBBBuf + 28 + ((*gVar.ImgMyBB).NumEDAB * sizeof(CyvoNix.Reference.Struct.EDABStruct));
            byte* tmpMyNameBuf  = LinearAddr + 28 + ((*gVar.ImgMyBB).NumEDAB * sizeof(CyvoNix.Reference.Struct.EDABStruct));
            // The name may use only the buffer space left after the table, so a missing terminator
            // ends the run instead of writing past 300 bytes.
            long nameRoom       = myBBBufSize - (namePtr - gVar.Image_MyBBBuf);

            for (j = 0; true; ++j)
            {
                if (j >= nameRoom)
                {
                    aflashExit("Image MyBB Name out of range!!");
                    return;
                }

                if (tmpMyNameBuf[j] != 0x00)
                {
                    namePtr[j] = tmpMyNameBuf[j];
                    fileImg += (char)(namePtr[j]);
                }
                else
                {
                    // The terminating zero is also copied and appended, so imgName ends with a NUL
                    // character.
                    namePtr[j] = tmpMyNameBuf[j];
                    fileImg += (char)(namePtr[j]);
                    break;
                }
            }

            gVar.imgName = fileImg;
            // Marks the byte just after the name's terminator in the source image.
            gVar.Image_MyBB_Linear_End = (ulong)(tmpMyNameBuf + (j + 1));

            if (((*gVar.ImgMyBB).BB_BaseMyBBRev & 0xFF) == 0x03)
            {
                gVar.imgBoxTextShow("BB_BaseMyBBRev 0x03 comming !", "");
                for (j = 0; j < 1000; ++j)
                {
                    UInt16 marker = *(UInt16*)((byte*)gVar.Image_MyBB_Linear_End + j);
                    if (marker == (0x55AA))
                    {
                        break;
                    }
                }

                // For revision 3 the end moves past the first 0x55AA word within 1000 bytes plus
                // two more bytes, j + 4 in all; with no match it moves 1004.
                gVar.Image_MyBB_Linear_End += (uint)(j + 4);
            }
            #endregion
            gVar.dbBoxTextShow("Note : ", "Get Image MyBB Information end!");
        }

        /// <summary>
        /// An argument of 1 selects the local firmware's MyBB and any other value the image's; the
        /// same holds for GetMyBB_BBBase.
        /// </summary>
        unsafe private uint GetMyBB_BBSize(uint BIOSorImage)
        {
            if (BIOSorImage == 1)
            {
                return (*gVar.localMyBB).BB_Size;
            }
            else
            {
                return (*gVar.ImgMyBB).BB_Size;
            }
        }

        unsafe private uint GetMyBB_BBBase(uint BIOSorImage)
        {
            if (BIOSorImage == 1)
            {
                // Masks off the low byte, which holds the revision, e.g. 0xFFE00003 gives base
                // 0xFFE00000.
                return ((*gVar.localMyBB).BB_BaseMyBBRev & 0xFFFFFF00);
            }
            else
            {
                return ((*gVar.ImgMyBB).BB_BaseMyBBRev & 0xFFFFFF00);
            }
        }

        /// <summary>
        /// Adds Len bytes with 32-bit wraparound; Len must not exceed img.Length.
        /// </summary>
        private uint CalculateCheckSum(byte[] img, uint Len)
        {
            uint i;
            uint cksum          = 0;

            for (i = 0; i < Len; ++i)
            {
                cksum += img[i];
            }

            return cksum;
        }

        /// <summary>
        /// Finds the first 4-byte-aligned "MyBB" tag in the image, reads its EDAB table and
        /// subtracts the sum of every listed block's bytes from allSum. Entries are 8 bytes at tag
        /// + 28: an address, then a length.
        /// </summary>
        public uint CalculateGPNVCheckSum(uint allSum)
        {
            UInt32 romSize      = (uint)gVar.biosImgData.Length;
            byte[] romstream    = gVar.biosImgData;
            int myBBFound       = 0;
            int i;
            int myBB_Offset     = 0;
            int numEDABOffset;
            int allEDABSum      = 0;

            // Only offsets that are multiples of 4 are checked, so a tag at any other offset is
            // not found.
            for (i = 0; i < (romstream.Length / 4); i++)
            {
                String str = System.Text.Encoding.ASCII.GetString(romstream, 4 * i, 4);

                if (str.Contains("MyBB"))
                {
                    myBBFound = 1;
                    break;
                }
            }

            if (myBBFound == 0)
            {
                aflashExit("ROM File no MyBB sing.!!");
                return 0;
            }
            myBB_Offset     = i * 4;
            numEDABOffset   = myBB_Offset + 24;
            int numEDAB     = BitConverter.ToInt32(romstream, numEDABOffset);

            if (numEDAB == 0)
            {
                aflashExit("NumEDAB==0!!");
                return 0;
            }
            UInt32 previousAddr = 0;

            for (int j = 0; j < numEDAB; j++)
            {
                int edabOffset      = (myBB_Offset + 28 + (j * 8));
                UInt32 Addr         = (UInt32)BitConverter.ToInt32(romstream, edabOffset);

                // Only an address equal to the one just before it is skipped; an address of zero
                // on the first entry is also skipped, since previousAddr starts at zero.
                if (previousAddr == Addr)   // Skip same address.
                {
                    MessageBox.Show("MYBB Block address error, please check!!");
                    continue;
                }

                previousAddr    = Addr;
                // Distance from the block address to the top of the 4 GB space, treating the image
                // as ending there.
                UInt32 Len      = uint.MaxValue - Addr;

                if (romSize < Len)
                {
                    gVar.dbBoxTextShow("NOTE : ", "romSize < area!!");
                    continue;
                }

                // Converts the address to an image offset, e.g. a 0x800000-byte image and address
                // 0xFFF00000 give Len 0xFFFFF and offset 0x700000.
                UInt32 blockOffset = romSize - 1 - Len;
                Int32 reserveadd = BitConverter.ToInt32(romstream, (int)blockOffset);
                UInt32 checklen  = (UInt32)BitConverter.ToInt32(romstream, edabOffset + 4);

                for (UInt32 i2 = 0; i2 < checklen; i2++)
                {
                    allEDABSum += romstream[blockOffset + i2];
                }
            }

            allSum              -= (uint)allEDABSum;
            return allSum;
        }

        /// <summary>
        /// Returns an unmanaged copy of the structure; the caller owns it and must release it with
        /// Marshal.FreeHGlobal.
        /// </summary>
        private static IntPtr StructToPtr(object obj)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(obj));
            Marshal.StructureToPtr(obj, ptr, false);
            return ptr;
        }

        //Function Start
        unsafe public UInt16 Flash_ASL_ROM_Architecture(UInt16 FSTA)
        {
            Reference.WMIAPI.WMIACPI_Fun66_Struct* ArgFun66 = (Reference.WMIAPI.WMIACPI_Fun66_Struct*)(ArgStruct + 1);

            if (ArgStruct == null)
                MessageBox.Show("ERROR : Flash_ASL_ROM_Architecture");

            (*ArgStruct).MainFunc   = 102;
            (*ArgStruct).SubFunc    = 1;
            (*ArgFun66).FSFN        = 7;   // ROM Architecture
            (*ArgFun66).FSTA        = FSTA;
            Reference.WMIAPI.WMIACPI_Set_WARG((byte*)ArgStruct, 256);
            Reference.WMIAPI.WMIACPI_Call_Method();
            Reference.WMIAPI.WMIACPI_Get_WARG((byte*)ArgStruct, 256);
            return (*ArgFun66).FSTA;
        }

        /// <summary>
        /// Sends function 0 with the caller's FSTA; the block is not read back, so the result is
        /// not checked here.
        /// </summary>
        unsafe public void Flash_ASL_ROM_Control(UInt16 FSTA)
        {
            Reference.WMIAPI.WMIACPI_Fun66_Struct* ArgFun66 = (Reference.WMIAPI.WMIACPI_Fun66_Struct*)(ArgStruct + 1);

            (*ArgStruct).MainFunc       = 102;
            (*ArgStruct).SubFunc        = 1;
            (*ArgFun66).FSFN            = 0;   // ROM Control
            (*ArgFun66).FSTA            = FSTA;

            Reference.WMIAPI.WMIACPI_Set_WARG((byte*)ArgStruct, 256);
            Reference.WMIAPI.WMIACPI_Call_Method();
        }

        /// <summary>
        /// Sends function 2 with the caller's FSTA and returns the status written back.
        /// </summary>
        unsafe public UInt16 Flash_ASL_Erase(UInt16 FSTA)
        {
            Reference.WMIAPI.WMIACPI_Fun66_Struct* ArgFun66 = (Reference.WMIAPI.WMIACPI_Fun66_Struct*)(ArgStruct + 1);

            (*ArgStruct).MainFunc   = 102;
            (*ArgStruct).SubFunc    = 1;
            (*ArgFun66).FSFN        = 2;   // Erase
            (*ArgFun66).FSTA        = FSTA;
            Reference.WMIAPI.WMIACPI_Set_WARG((byte*)ArgStruct, 256);
            Reference.WMIAPI.WMIACPI_Call_Method();
            Reference.WMIAPI.WMIACPI_Get_WARG((byte*)ArgStruct, 256);

            return (*ArgFun66).FSTA;
        }

        /// <summary>
        /// Sends function 3 with an address and size and, when both are present, pushes up to 65535
        /// bytes from img as payload; it returns the status written back.
        /// </summary>
        unsafe public UInt16 Flash_ASL_Write(uint FADR, UInt16 FSIZ, byte* img)
        {
            Reference.WMIAPI.WMIACPI_Fun66_Struct* ArgFun66 = (Reference.WMIAPI.WMIACPI_Fun66_Struct*)(ArgStruct + 1);

            (*ArgStruct).MainFunc   = 102;
            (*ArgStruct).SubFunc    = 1;
            (*ArgFun66).FSFN        = 3;   // Write
            (*ArgFun66).FADR        = FADR;
            (*ArgFun66).FSIZ        = FSIZ;
            Reference.WMIAPI.WMIACPI_Set_WARG((byte*)ArgStruct, 256);
            if ((FSIZ != 0) && (img != null))
                Reference.WMIAPI.WMIACPI_Set_WPLD(img, FSIZ);
            Reference.WMIAPI.WMIACPI_Call_Method();
            Reference.WMIAPI.WMIACPI_Get_WARG((byte*)ArgStruct, 256);

            return (*ArgFun66).FSTA;
        }

        /// <summary>
        /// Uses the same function 3 as Flash_ASL_Write but pushes no payload, so only the address
        /// and size are sent.
        /// </summary>
        unsafe public UInt16 Flash_ASL_SecureWrite(uint FADR, UInt16 FSIZ)
        {
            Reference.WMIAPI.WMIACPI_Fun66_Struct* ArgFun66 = (Reference.WMIAPI.WMIACPI_Fun66_Struct*)(ArgStruct + 1);

            (*ArgStruct).MainFunc   = 102;
            (*ArgStruct).SubFunc    = 1;
            (*ArgFun66).FSFN        = 3;   // Write
            (*ArgFun66).FADR        = FADR;
            (*ArgFun66).FSIZ        = FSIZ;
            Reference.WMIAPI.WMIACPI_Set_WARG((byte*)ArgStruct, 256);
            Reference.WMIAPI.WMIACPI_Call_Method();
            Reference.WMIAPI.WMIACPI_Get_WARG((byte*)ArgStruct, 256);

            return (*ArgFun66).FSTA;
        }

        /// <summary>
        /// Always lets the system sleep again and shows the message; when rootPassWord is set it
        /// returns to the caller, otherwise it ends the process with the current
        /// Environment.ExitCode.
        /// </summary>
        public void aflashExit(String str)
        {
            if (gVar.rootPassWord)
            {
                RestoreSleep();
                MessageBox.Show(str);
                return;
            }

            RestoreSleep();
            MessageBox.Show(str);

            Environment.Exit(Environment.ExitCode);
        }

        #region Sleep
        /// <summary>
        /// Continuous combined with System, and optionally Display, keeps the machine and screen
        /// awake until the state is replaced, as RestoreSleep does.
        /// </summary>
        public void PreventSleep(bool includeDisplay)
        {
            if (includeDisplay)
            {
                Reference.Win32API.SetThreadExecutionState(Reference.Win32API.ExecutionFlag.System | Reference.Win32API.ExecutionFlag.Display | Reference.Win32API.ExecutionFlag.Continuous);
            }
            else
            {
                Reference.Win32API.SetThreadExecutionState(Reference.Win32API.ExecutionFlag.System | Reference.Win32API.ExecutionFlag.Continuous);
            }
        }

        /// <summary>
        /// Setting Continuous alone clears the earlier System and Display requests, so normal sleep
        /// timers apply again.
        /// </summary>
        public void RestoreSleep()
        {
            Reference.Win32API.SetThreadExecutionState(Reference.Win32API.ExecutionFlag.Continuous);
        }

        /// <summary>
        /// Without Continuous the call only resets the idle timer once, so it has to be repeated to
        /// keep the machine awake.
        /// </summary>
        public void ResetSleepTimer(bool includeDisplay = false)
        {
            if (includeDisplay)
            {
                Reference.Win32API.SetThreadExecutionState(Reference.Win32API.ExecutionFlag.System | Reference.Win32API.ExecutionFlag.Display);
            }
            else
            {
                Reference.Win32API.SetThreadExecutionState(Reference.Win32API.ExecutionFlag.System);

            }
        }
        #endregion
    }

}
