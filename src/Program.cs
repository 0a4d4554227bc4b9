/*
 * Runs MainForm on an STA thread as the application's main window.
 */
using System;
using System.Windows.Forms;

namespace FileInspection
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
