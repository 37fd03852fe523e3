/*
 * Startup reads the file named by the first command-line argument as one path per line, keeps only
 * paths that exist on disk, and opens the main window with that list.
 */
using System.Data;
using System.Windows;
using Fenvalio;
using IndexCommons.IO;
using Fenvalio.Helper;
using System.IO;
using System.Linq;

namespace EvnoDex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string[] fileList = new string[] { };
            if (e.Args.Length > 0)
            {
                // Any failure reading the list file is swallowed, so the window still opens with
                // no items.
                try
                {
                    var items = File.ReadAllLines(e.Args[0]);
                    fileList = items.Where(x => File.Exists(x)).ToArray();
                }
                catch { }
            }
            var win = new MainWindow(fileList);
            win.Show();

        }
    }
}
