using System;
using System.Windows.Forms;

namespace GReader
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // No Application.EnableVisualStyles call; the form runs with classic styles.
            Application.Run(new Form1());
        }
    }
}
