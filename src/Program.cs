using System.Windows.Forms;
using Ctrlvc.UI;

namespace Ctrlvc;

internal static class Program
{
    /// <summary>
    /// Runs the tray program on its data folder: ApplicationData\CTRLVC.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        var baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CTRLVC");
        Directory.CreateDirectory(baseDir);
        Application.Run(new TrayApplicationContext(baseDir));
    }
}
