using System.Windows.Forms;
using BelnoZo.Branding;
using Logging;

namespace BelnoZo.Presentation
{
    /// <summary>
    /// Runs the client's user interface on the calling thread.
    /// </summary>
    public static class GUIManager
    {
        static readonly ILog log = LogManager.GetClassLogger(typeof(GUIManager));

        /// <summary>
        /// Shows the main window, titled with the brand's name, and returns when it is closed.
        /// </summary>
        public static void run()
        {
            Application.EnableVisualStyles();
            using (var mainWindow = new Form { Text = BrandSettings.AppName, Name = "MainWindow" })
            {
                log.Info("GUI started");
                Application.Run(mainWindow);
            }
            log.Info("GUI closed");
        }
    }
}
