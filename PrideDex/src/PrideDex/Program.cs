using System;
using System.Windows.Forms;

namespace PrideDex
{
    static class Program
    {
        /// <summary>
        /// PrideDex.exe [COM port] [baud rate]: the GPS receiver's port, 1 and 4800 when not given.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new Form1(args));
        }
    }
}
