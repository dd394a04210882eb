using System;
using System.Windows.Forms;
using BRASATEC.Forms.Simulator;

namespace BRASATEC.Data.Simulation
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Must run before any control is created, or the styles are not applied.
            Application.EnableVisualStyles();
            // Must be called before the first window is created, otherwise Windows Forms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SimulatorForm());
        }
    }
}
