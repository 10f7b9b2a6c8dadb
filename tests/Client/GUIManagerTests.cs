/*
 * Runs GUIManager.run on an STA thread and looks for a visible MainWindow up to 100 times, 100 ms
 * apart. When it appears, the title is read and the window closed through Invoke on the window's
 * thread. The title must equal the brand's app name, and run must return within 10 s of the close.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BelnoZo.Branding;
using BelnoZo.Presentation;
using SoldeLor.Tests.Shell;
using Xunit;

namespace SoldeLor.Tests.Client
{
    [Collection("ClientProfile")]
    public class GUIManagerTests
    {
        [Fact]
        public void MainWindowShowsTheAppNameAndClosingItEndsTheRun()
        {
            TestDisplay.Ensure();
            string title = null;
            var gui = new Thread(GUIManager.run);
            gui.SetApartmentState(ApartmentState.STA);
            gui.Start();
            for (int i = 0; i < 100 && title == null; i++)
            {
                Thread.Sleep(100);
                var window = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "MainWindow" && f.Visible);
                if (window != null)
                {
                    title = (string)window.Invoke((System.Func<string>)(() => { var text = window.Text; window.Close(); return text; }));
                }
            }
            Assert.Equal(BrandSettings.AppName, title);
            Assert.True(gui.Join(10000));
        }
    }
}
