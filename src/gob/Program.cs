using System;
using System.Windows.Forms;

namespace gob
{
    /// <summary>
    /// Starts the program: settings are read before the main window opens and written after it
    /// closes.
    /// </summary>
    public class Program
    {
        [STAThread]
        static void Main()
        {
            GOBConfig.ReadConfigFile();
            Application.Run(new MainForm());
            if (GOBConfig.Defaults.SaveSettingsOnExit)
                GOBConfig.WriteConfigFile();
        }
    }
}
