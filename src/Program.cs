/*
 * Starts the program by running the main window on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace MSFS
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
