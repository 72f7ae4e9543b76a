/*
 * Starts the program by creating the shared state and running the help form with it.
 */
using System;
using System.Windows.Forms;

namespace CyvoNix
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Header.GlobalVar gVar = new Header.GlobalVar();
            Application.Run(new HelpForm(gVar));
        }
    }
}
