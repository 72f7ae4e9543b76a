/*
 * Checks the help form built two ways: from the shared state, where it prints the flash tool
 * signature fields, and from the debug box, where its text is a copy taken when the form is built.
 */
using System.Linq;
using System.Windows.Forms;
using CyvoNix;
using Xunit;

public class HelpFormTests
{
    static string BoxText(Form form)
    {
        return form.Controls.OfType<RichTextBox>().Single().Text;
    }

    [Fact]
    public void ShowsTheFlashToolSignature()
    {
        var gVar = new CyvoNix.Header.GlobalVar();
        // Byte 8 is the low byte of IDNumber, so 26 shows as 0x1A.
        gVar.FTStructure[8] = 26;   // IDNumber

        string text = BoxText(new HelpForm(gVar));

        Assert.Contains("Flash tool Minor Revision : 3\n", text);
        Assert.Contains("Flash tool Major Revision : 1\n", text);
        Assert.Contains("Flash tool IDNumber       : 0x1A\n", text);
        Assert.Contains("\"/PSW: + password\"", text);
    }

    [Fact]
    public void ShowsACopyOfTheDebugBox()
    {
        var gVar = new CyvoNix.Header.GlobalVar();
        gVar.dbBoxTextShow("NumEDAB", "2");

        var form = new HelpForm(gVar.dbBox);
        gVar.dbBoxTextShow("Note : ", "later");

        Assert.Equal("NumEDAB 2\n", BoxText(form));
    }
}
