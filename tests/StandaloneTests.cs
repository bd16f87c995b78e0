/*
 * Runs the entry point of the assembly that holds EdgeWebView, and inspects the first form it
 * opens from an Application.Idle handler. It then checks that Helper logs information only with
 * full logging, while errors are always written.
 */
using System.Diagnostics;
using System.Windows.Forms;
using CommonHelper;
using EdgeBrowser;
using Microsoft.Toolkit.Forms.UI.Controls;
using Xunit;

namespace Tests
{
    public class StandaloneTests
    {
        [Fact]
        public void ProgramOpensTheWindowWithTheBrowserControlFillingIt()
        {
            Form shown = null;
            bool filled = false, visible = false;
            // Invoke returns only when the entry point does, so the idle handler closes the form
            // it finds. The handler is unhooked afterwards so it cannot fire during later tests.
            Application.Idle += CheckAndClose;
            typeof(EdgeWebView).Assembly.EntryPoint.Invoke(null, new object[0]);
            Application.Idle -= CheckAndClose;

            Assert.Equal("ArcGIS Add-In for M-Files Desktop", shown.Text);
            Assert.NotNull(shown.Icon);
            Assert.True(filled);
            Assert.True(visible);

            void CheckAndClose(object sender, System.EventArgs e)
            {
                // Acts once, and only after a form has opened. Idle keeps firing, and the closed
                // form must not be inspected again.
                if (shown != null || Application.OpenForms.Count == 0) return;
                shown = Application.OpenForms[0];
                var webView = (WebView)shown.Controls[0];
                filled = webView.Dock == DockStyle.Fill && webView.Bounds == shown.ClientRectangle;
                visible = shown.Visible && webView.Visible;
                shown.Close();
            }
        }

        [Fact]
        public void InformationIsLoggedOnlyWithFullLoggingAndErrorsAlways()
        {
            ApplicationLog.Clear();
            Helper.WriteToApplicationLog("quiet information", EventLogEntryType.Information, false);
            Helper.WriteToApplicationLog("full information", EventLogEntryType.Information, true);
            Helper.WriteToApplicationLog("an error", EventLogEntryType.Error, false);

            Assert.Equal(new[] { "Information: full information", "Error: an error" }, ApplicationLog.Entries());
        }
    }
}
