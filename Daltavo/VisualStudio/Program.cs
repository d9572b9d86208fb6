using System;
using System.Windows.Forms;

namespace Daltavo.VisualStudio
{
    /// <summary>
    /// The main program entry point.
    /// </summary>
    static class DesignerProgram
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Set before the main form is built, so code run from its constructor sees it.
            MyEnvironment.Standalone = true;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
