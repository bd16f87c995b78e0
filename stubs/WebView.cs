// Stand-in for the Windows 10 Edge web view control (Microsoft.Toolkit.Forms.UI.Controls.WebView)
// and its event-args types. It loads no page and runs no script: each navigation, document and
// script call is printed as one line on standard output and shown as text in the control.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT;

namespace Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT
{
    public class WebViewControlPermissionRequestedEventArgs : EventArgs { }

    public class WebViewControlUnsupportedUriSchemeIdentifiedEventArgs : EventArgs { }

    public class WebViewControlUnviewableContentIdentifiedEventArgs : EventArgs { }

    public class WebViewControlNavigationCompletedEventArgs : EventArgs
    {
        public Uri Uri { get; internal set; }
    }

    public class WebViewControlScriptNotifyEventArgs : EventArgs
    {
        public string Value { get; internal set; }
    }
}

namespace Microsoft.Toolkit.Forms.UI.Controls
{
    public class WebView : Control, ISupportInitialize
    {
        public event EventHandler<WebViewControlPermissionRequestedEventArgs> PermissionRequested;
        public event EventHandler<WebViewControlUnsupportedUriSchemeIdentifiedEventArgs> UnsupportedUriSchemeIdentified;
        public event EventHandler<WebViewControlUnviewableContentIdentifiedEventArgs> UnviewableContentIdentified;
        public event EventHandler<WebViewControlNavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<WebViewControlScriptNotifyEventArgs> ScriptNotify;

        public bool IsPrivateNetworkClientServerCapabilityEnabled { get; set; }
        public bool IsScriptNotifyAllowed { get; set; }
        public bool IsJavaScriptEnabled { get; set; }

        public Uri Source { get; private set; } = new Uri("about:blank");

        /// <summary>The document last given to NavigateToString.</summary>
        public string DocumentText { get; private set; }

        /// <summary>Each InvokeScriptAsync call as name(arguments).</summary>
        public List<string> ScriptCalls { get; } = new List<string>();

        public void BeginInit() { }

        public void EndInit() { }

        public void Navigate(string source)
        {
            Source = new Uri(source);
            Report("Navigate: " + source);
            // The stub raises NavigationCompleted synchronously, before Navigate returns and with
            // no page loaded. The real control raises it later, once navigation finishes.
            NavigationCompleted?.Invoke(this, new WebViewControlNavigationCompletedEventArgs { Uri = Source });
        }

        public void NavigateToString(string text)
        {
            DocumentText = text;
            var shownText = Regex.Replace(Regex.Replace(text, @"<style[\s\S]*?</style>|<[^>]*>", " "), @"\s+", " ");
            Report("NavigateToString: " + shownText.Trim());
        }

        public Task<string> InvokeScriptAsync(string scriptName, params string[] arguments)
        {
            var call = scriptName + "(" + string.Join(", ", arguments) + ")";
            ScriptCalls.Add(call);
            Report("InvokeScriptAsync: " + call);
            // The stub always completes at once with a null result. The real control runs the
            // named function in the page and completes with the string it returns.
            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// The page's side of script notify: what a page script sends through window.external.notify.
        /// </summary>
        public void NotifyFromPage(string value)
        {
            if (IsScriptNotifyAllowed)
            {
                ScriptNotify?.Invoke(this, new WebViewControlScriptNotifyEventArgs { Value = value });
            }
        }

        private void Report(string line)
        {
            Console.WriteLine(line);
            Text += line + Environment.NewLine;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
            base.OnPaint(e);
        }
    }
}
