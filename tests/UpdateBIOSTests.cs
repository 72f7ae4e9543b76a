/*
 * Tests the flash calls, the initial error strings and the GPNV checksum of UpdateBIOS.
 * CloseMessageBoxes lets code that shows modal message boxes run inside a test by closing every
 * open form on a timer tick.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CyvoNix.Header;
using CyvoNix.Source;
using Xunit;

public class UpdateBIOSTests
{
    /// <summary>
    /// Runs action while a Windows Forms timer closes the message boxes that it shows; returns
    /// how many it closed.
    /// </summary>
    internal static int CloseMessageBoxes(Action action)
    {
        int closed = 0;
        using (var timer = new Timer { Interval = 200 })
        {
            timer.Tick += (sender, e) =>
            {
                // ToList copies the forms first, because closing a form changes
                // Application.OpenForms while the loop runs.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.Close();
                    ++closed;
                }
            };
            timer.Start();
            // The timer ticks only while a message loop runs, such as the one a modal message box
            // starts.
            action();
        }
        return closed;
    }

    [Fact]
    public unsafe void FlashCallsEraseAndWriteThePart()
    {
        var gVar = new GlobalVar();
        var update = new UpdateBIOS(gVar);
        byte[] data = { 0x12, 0x34, 0x56, 0x78 };
        byte[] back = new byte[4];

        // With ROM control set to 1 the calls below return 0; after it is set to 0 the same write
        // returns non-zero.
        update.Flash_ASL_ROM_Control(1);
        Assert.Equal(128, update.Flash_ASL_ROM_Architecture(0));
        fixed (byte* d = data)
            Assert.Equal(0, update.Flash_ASL_Write(0xFFFF0000, 4, d));
        // The secure write at 0xFFFFFFFC stores the data written at 0xFFFF0000, as the read-back
        // shows.
        Assert.Equal(0, update.Flash_ASL_SecureWrite(0xFFFFFFFC, 4));
        fixed (byte* b = back)
            gVar.wmi.ReadMem_n(0xFFFFFFFC, b, 4);
        Assert.Equal(data, back);

        // Erasing block 127 turns the bytes at 0xFFFF0000 into 0xFF, so that address lies in block
        // 127.
        Assert.Equal(0, update.Flash_ASL_Erase(127));
        fixed (byte* b = back)
            gVar.wmi.ReadMem_n(0xFFFF0000, b, 4);
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, back);

        update.Flash_ASL_ROM_Control(0);
        fixed (byte* d = data)
            Assert.NotEqual(0, update.Flash_ASL_Write(0xFFFF0000, 4, d));
    }

    [Fact]
    public unsafe void InitialErrorCodesNameTheirErrors()
    {
        var gVar = new GlobalVar();
        var update = new UpdateBIOS(gVar);
        string[] expected = { null, "BIOS CheckSum Error", "BIOS Version doesn't support", "Data Structure is incompatible", "Other ERROR!!" };

        for (ushort code = 0; code < expected.Length; ++code)
        {
            *(ushort*)(gVar.payload + 12) = code;
            Assert.Equal(expected[code], update.Flash_ASL_Initial2_CheckErrorStr());
        }
    }

    [Fact]
    public void GPNVCheckSumLeavesOutTheMyBBBlocks()
    {
        // A 4 KB image seen at 0xFFFFF000: one block of 16 bytes at 0xFFFFF800, and one below
        // the image that is passed over.
        byte[] image = new byte[0x1000];
        // The MyBB header sits at image offset 0x100; offset 24 holds the block count and each
        // block's address and size follow from offset 28.
        Array.Copy(System.Text.Encoding.ASCII.GetBytes("MyBB"), 0, image, 0x100, 4);
        BitConverter.GetBytes(2).CopyTo(image, 0x100 + 24);
        BitConverter.GetBytes(0xFFFFF800u).CopyTo(image, 0x100 + 28);
        BitConverter.GetBytes(16).CopyTo(image, 0x100 + 32);
        BitConverter.GetBytes(0xFFF00000u).CopyTo(image, 0x100 + 36);
        BitConverter.GetBytes(16).CopyTo(image, 0x100 + 40);
        // 0xFFFFF800 − 0xFFFFF000 = 0x800, so the block's 16 bytes of value 5 go at image offset
        // 0x800.
        for (int i = 0; i < 16; ++i)
            image[0x800 + i] = 5;
        var update = new UpdateBIOS(new GlobalVar { biosImgData = image });

        // The rest of the image is zero, so only the block's 80 bytes (16 × 5) change the result:
        // 1000 − 80 = 920.
        Assert.Equal(1000u - 16 * 5, update.CalculateGPNVCheckSum(1000));
    }

    [Fact]
    public void GPNVCheckSumWithoutMyBBShowsItsMessageAndReturnsZero()
    {
        // With no MyBB signature one message box is shown and 0 is returned; rootPassWord is set
        // as in the exit test, where it lets the exit path return.
        var update = new UpdateBIOS(new GlobalVar { biosImgData = new byte[0x1000], rootPassWord = true });
        uint sum = 1;

        Assert.Equal(1, CloseMessageBoxes(() => sum = update.CalculateGPNVCheckSum(1000)));
        Assert.Equal(0u, sum);
    }
}
