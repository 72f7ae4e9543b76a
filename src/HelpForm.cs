/*
 * Shows a black read-only text window holding either text copied from another box or a fixed help
 * text built around flash-tool signature values. The second constructor pins the byte array
 * gVar.FTStructure and reads its start as a FlashToolSignatureStruct, whose revision and ID fields
 * are formatted into the text.
 */
using System.Windows.Forms;
using CyvoNix.Reference;

namespace CyvoNix
{
    public partial class HelpForm : Form
    {
        /// <summary>
        /// Set only by the constructor that takes a GlobalVar; the copying constructor leaves it
        /// null.
        /// </summary>
        Header.GlobalVar gVar;


        public HelpForm(RichTextBox richTextBox)
        {
            InitializeComponent();
            // Copies plain Text only, so colours and fonts of the source box are not carried over.
            richTextBox1.Text = richTextBox.Text;
        }

        public HelpForm(Header.GlobalVar gVar)
        {
            InitializeComponent();
            this.gVar = gVar;
            unsafe
            {
                // Pinning keeps the array from moving while the pointer is used; an empty
                // FTStructure throws on index 0.
                fixed (byte* p = &gVar.FTStructure[0])
                {
                    // With Pack=1 the fields sit at fixed byte offsets, IDNumber at 8–11 and the
                    // revisions at 12 and 13, so the array needs at least 32 bytes for every field
                    // to come from it.
                    Struct.FlashToolSignatureStruct* flashToolSignatureStruct = (Struct.FlashToolSignatureStruct*)(p);
                    // IDNumber is printed as unpadded upper-case hex: bytes 01 02 00 00 at offset
                    // 8 read little-endian as 0x201 and show as "0x201".
                    richTextBox1.Text = "aflash# version :  1.3 (x64)" +
                                        "\nUpdate data     :2015/07/13" +
                                        "\n***************************************" +
                                        "\nFlash tool Minor Revision : " + flashToolSignatureStruct->MinorRevision +
                                        "\nFlash tool Major Revision : " + flashToolSignatureStruct->MajorRevision +
                                        "\nFlash tool IDNumber       : 0x" + flashToolSignatureStruct->IDNumber.ToString("X") +
                                        "\n***************************************" +
                                        "\nSupport Commend :" +
                                        "\n  \"/auto: + file name\"" +
                                        "\n  \"/dump: + file name\"" +
                                        "\n  \"/ALLBIOS\"" +
                                        "\n  \"/FORCE\"" +
                                        "\n  \"/NOGPNV\"" +
                                        "\n  \"/PSW: + password\"" +
                                        "\n  \"/NOVER\"" +
                                        "\n  \"/RST\"" +
                                        "\n***************************************" +
                                        "\n2015/02/25 : Remove fast mode when programing flash rom ." +
                                        "\n2015/03/20 : Remove using auto comment to updata bios that will not show MessageBox." +
                                        "\n2015/03/24 : Add /rst, /L , /dump  commend to support factory update bios."+
                                        "\n2015/03/25 : Modify for release(version 1.0)."+
                                        "\n2015/04/01 : Add commend to skip model name is different."+
                                        "\n2015/06/29 : Add function to prevent system sleep."+
                                        "\n2015/07/13 : Build for x64 and add support for winpe.";
                }
            }
        }
    }
}
