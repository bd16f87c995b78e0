/*
 * Hosts a web view that shows a map page, passes the add-in configuration to that page in the
 * query string, and relays messages between the page script and the host. The page sends JSON
 * notifications to ScriptNotify, which raises OnMapClicked for clicked objects, stores a sign-in
 * token as a cookie, or logs a message. The host calls Navigate to load the page with its
 * configuration, then NavigateToObjectID to call the page's NavigateToObject function with the
 * cookie saved earlier. Closing the window only hides it, and CloseView is the path that tears it
 * down.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Windows.Web.Http.Filters;
using Windows.Web.Http;
using System.Reflection;
using CommonHelper;
using Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT;
using MFiles.ArcGIS.Desktop.AddIn.Configuration;

namespace EdgeBrowser
{
    public partial class EdgeWebView : Form
    {
        /// <summary>
        /// Raised by MapClicked with the target string as the sender and null event args, so
        /// subscribers must read the sender to get the clicked object.
        /// </summary>
        public event EventHandler OnMapClicked;
        /// <summary>
        /// Holds the last window state other than Minimized, which OnClientSizeChanged records, so
        /// a caller can restore the window to Normal or Maximized.
        /// </summary>
        public FormWindowState WindowStateBeforeMinimize { get; set; }

        /// <summary>
        /// Assigned only by the three-argument constructor; Navigate, ScriptNotify and
        /// NavigateToObjectID read it, so they need an instance built that way.
        /// </summary>
        private Configuration Configuration { get; set; }
        /// <summary>
        /// Passed to every log call; it stays false on an instance made by the parameterless
        /// constructor.
        /// </summary>
        private bool FullLogging { get; set; }
        /// <summary>
        /// Used only to find the screen that the map window should avoid when several screens
        /// exist.
        /// </summary>
        private IntPtr MFilesWindowHandle { get; set; }

        /// <summary>
        /// Name of the sign-in cookie that SetCookie in ScriptNotify writes and NavigateToObjectID
        /// reads back.
        /// </summary>
        private string ArcGISCookieName = "M-Files.ArcGIS.access";

        /// <summary>
        /// Used by Program.Main. It wires the logging handlers, but it sets no configuration,
        /// screen placement, close handling or script notifications.
        /// </summary>
        public EdgeWebView()
        {
            InitializeComponent();
            Shown += WebView_Shown;
            //Events to log
            webView1.PermissionRequested += new EventHandler<WebViewControlPermissionRequestedEventArgs>(PermissionRequested);
            webView1.UnsupportedUriSchemeIdentified += new EventHandler<WebViewControlUnsupportedUriSchemeIdentifiedEventArgs>(UnsupportedUriSchemeIdentified);
            webView1.UnviewableContentIdentified += new EventHandler<WebViewControlUnviewableContentIdentifiedEventArgs>(UnviewableContentIdentified);
            webView1.NavigationCompleted += new EventHandler<WebViewControlNavigationCompletedEventArgs>(NavigationCompleted);
            if(!webView1.Visible)
            {
                Helper.WriteToApplicationLog("WebView is not visible. Setting it visible.", EventLogEntryType.Information, FullLogging);
                webView1.Visible = true;
            }
        }

        /// <summary>
        /// These four handlers only log the properties of their event args; taking EventArgs lets
        /// one signature fit each typed event.
        /// </summary>
        private void PermissionRequested(object sender, System.EventArgs args)
        {
            Helper.WriteToApplicationLog("WebView requested permission: \n\n" + Helper.GetPropertiesAsString(args), EventLogEntryType.Information, FullLogging);
        }

        private void UnsupportedUriSchemeIdentified(object sender, System.EventArgs args)
        {
            Helper.WriteToApplicationLog("UnsupportedUriSchemeIdentified: \n\n" + Helper.GetPropertiesAsString(args), EventLogEntryType.Information, FullLogging);
        }

        private void UnviewableContentIdentified(object sender, System.EventArgs args)
        {
            Helper.WriteToApplicationLog("UnviewableContentIdentified: \n\n" + Helper.GetPropertiesAsString(args), EventLogEntryType.Information, FullLogging);
        }

        private void NavigationCompleted(object sender, System.EventArgs args)
        {
            Helper.WriteToApplicationLog("NavigationCompleted: \n\n" + Helper.GetPropertiesAsString(args), EventLogEntryType.Information, FullLogging);
        }

        private void WebView_Shown(object sender, System.EventArgs e)
        {
            // Bring the webview to focus when it is shown.
            this.BringToFront();
        }

        /// <summary>
        /// Wires logging, places the window, stores the settings, and then enables script
        /// notifications. Exceptions are rethrown unchanged.
        /// </summary>
        public EdgeWebView(Configuration configuration, bool fullLogging, IntPtr mfilesWindowHandle)
        {
            try
            {
                InitializeComponent();
                Shown += WebView_Shown;
                //Events to log
                webView1.PermissionRequested += new EventHandler<WebViewControlPermissionRequestedEventArgs>(PermissionRequested);
                webView1.UnsupportedUriSchemeIdentified += new EventHandler<WebViewControlUnsupportedUriSchemeIdentifiedEventArgs>(UnsupportedUriSchemeIdentified);
                webView1.UnviewableContentIdentified += new EventHandler<WebViewControlUnviewableContentIdentifiedEventArgs>(UnviewableContentIdentified);
                webView1.NavigationCompleted += new EventHandler<WebViewControlNavigationCompletedEventArgs>(NavigationCompleted);
                MFilesWindowHandle = mfilesWindowHandle;

                FormClosing += Form_Closing;
                var allScreens = Screen.AllScreens;
                if (allScreens.Length > 1)
                {
                    WindowState = FormWindowState.Maximized;
                    StartPosition = FormStartPosition.Manual;
                    // With several screens, the window takes the bounds of the first screen whose
                    // device name differs from the one holding mfilesWindowHandle.
                    var mFilesScreen = Screen.FromHandle(MFilesWindowHandle);
                    var targetScreen = allScreens.Where(x => !x.DeviceName.Equals(mFilesScreen.DeviceName)).FirstOrDefault();
                    var bounds = targetScreen.Bounds;
                    SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                }
                else if(allScreens.Length == 1)
                {
                    StartPosition = FormStartPosition.Manual;
                    var bounds = allScreens[0].Bounds;
                    // Example: a 1920x1080 screen at (0,0) gives x 960 and width 960, so the
                    // window covers the right half of the screen.
                    SetBounds(bounds.Width / 2, bounds.Y, bounds.Width / 2, bounds.Height);
                }

                FullLogging = fullLogging;
                Configuration = configuration;

                // The window shows before script notify is enabled below; FullLogging and
                // Configuration are already assigned.
                if(Configuration.openMapAutomatically)
                {
                    // When openMapAutomatically is false, the form stays hidden until a caller
                    // shows it.
                    Show();
                }

                Helper.WriteToApplicationLog($"IsPrivateNetworkClientServerCapabilityEnabled: {webView1.IsPrivateNetworkClientServerCapabilityEnabled}.", EventLogEntryType.Information, FullLogging);

                if (webView1.Visible == false)
                {
                    Helper.WriteToApplicationLog("WebView is not visible. Setting it visible.", EventLogEntryType.Information, FullLogging);
                    webView1.Visible = true;
                }

                // ScriptNotify is the only channel from the page to the host, and it works only
                // while script notifications are allowed.
                webView1.IsScriptNotifyAllowed = true;
                webView1.ScriptNotify += this.ScriptNotify;
                webView1.IsJavaScriptEnabled = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The web view is disposed first. Close is then cancelled by Form_Closing, so the Dispose
        /// call is what actually releases the form.
        /// </summary>
        public void CloseView()
        {
            webView1.Dispose();
            Close();
            Dispose();
        }

        /// <summary>
        /// Cancelling every close keeps the form and its loaded page alive, so the user's close
        /// button only hides the window.
        /// </summary>
        private void Form_Closing(object sender, FormClosingEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Minimizing leaves the stored value alone, so a window that was Maximized still reports
        /// Maximized while it is minimized.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            if (this.WindowState != FormWindowState.Minimized)
            {
                WindowStateBeforeMinimize = this.WindowState;
            }
            base.OnClientSizeChanged(e);
        }

        /// <summary>
        /// args.Value is JSON such as
        /// {"command":"NavigateToObj","parameters":{"target":"42:parcel"}}. Bad JSON, a missing key
        /// or a null command is caught, and the exception is logged with the raw payload instead of
        /// propagating. Unknown commands are ignored.
        /// </summary>
        public void ScriptNotify(object sender, WebViewControlScriptNotifyEventArgs args)
        {
            try
            {
                var command = JsonConvert.DeserializeObject<NotificationCommand>(args.Value);
                if (command.command.Equals("NavigateToObj"))
                {
                    Helper.WriteToApplicationLog("Map clicked for " + command.parameters["target"], EventLogEntryType.Information, FullLogging);

                    int viewId = -1;
                    // Only a target that splits into exactly two parts is looked up as an object
                    // id and type; any other shape keeps viewId at -1.
                    var items = command.parameters["target"].Split(':');
                    if (items.Length == 2) //objid:externalobjecttype
                    {
                        // rels is dynamic, so reading viewId binds at run time, and a failure
                        // there reaches the catch block.
                        Configuration.GetRelationshipAsString(items[1], out dynamic rels);

                        if (rels != null)
                        {
                            viewId = rels.viewId;
                        }
                    }
                    // The view id is appended only when a relationship gave one; a space always
                    // separates the target from that suffix.
                    var point = $"{command.parameters["target"]} {(viewId > -1 ? $":{viewId}" : "")}";
                    // Example: target "42:parcel" with viewId 7 gives "42:parcel :7", and without
                    // a relationship it gives "42:parcel " with a trailing space.
                    MapClicked(point);
                }
                else if (command.command.Equals("SetCookie"))
                {
                    // When saveAuthenticationCookie is off, the token is dropped and nothing is
                    // stored.
                    if (Configuration.saveAuthenticationCookie)
                    {
                        var uri = new Uri(Configuration.portalUrl);
                        using (var httpFilter = new HttpBaseProtocolFilter())
                        {
                            // Scoping the cookie to the portal host and path "/" lets
                            // GetCookieValueFromManager, which queries by portalUrl, find it
                            // again.
                            var httpCookie = new HttpCookie(ArcGISCookieName, uri.Host, "/");
                            httpCookie.Value = command.parameters["token"];

                            httpFilter.CookieManager.SetCookie(httpCookie);
                        }
                    }
                }
                else if (command.command.Equals("ReportMessage"))
                {
                    // The value under the "error" key is logged at Information level.
                    Helper.WriteToApplicationLog(command.parameters["error"], EventLogEntryType.Information, FullLogging);
                }
            }
            catch (Exception e)
            {
                Helper.WriteToApplicationLog($"{e.ToString()}\n\n{args.Value}", EventLogEntryType.Error, FullLogging);
            }
        }

        /// <summary>
        /// Without a valid licence, a static notice page is shown and no configuration is sent.
        /// </summary>
        public void Navigate(string url)
        {
            if (!Configuration.licenceValid)
            {
                var html = @"<!DOCTYPE html>
						<html>
						<head>
						<style>
						#parent {
							padding: 10% 0;
							background-color:lightgray;
							text-align:center;
						}
						#child {
							padding: 10% 0;
							color:gray;
							font-family: Arial, Helvetica, sans-serif;
						}
						</style>
						</head>
						<body style=""background-color:lightgray;"">
						  <div id=""parent"">
							  <div id=""child""><h1>The map can't be shown because there's no ArcGIS add-in license in use in the vault.</h1></div>
						   </div>
						 </body>
						 </html>";
                webView1.NavigateToString(html);
                return;
            }

            // Each non-null public property except objectTypeRelationships becomes name=value with
            // the value URL-encoded, so a value "a b" becomes "a+b". Relationships are then
            // appended as one encoded string taken from GetRelationshipAsString with an empty
            // type.
            var configList = Configuration.GetType().GetProperties()
              .Where(p => p.GetValue(Configuration, null) != null && p.Name != "objectTypeRelationships")
              .Select(p => p.Name + "=" + WebUtility.UrlEncode(p.GetValue(Configuration, null).ToString()));
            string configParams = String.Join("&", configList.ToArray());
            configParams += "&relationship=" + WebUtility.UrlEncode(Configuration.GetRelationshipAsString("", out object relationships));

            // Navigation happens only when the current source differs from the URL that would be
            // built, so repeated calls with the same configuration do not reload the page.
            if (!webView1.Source.Equals(url + "?" + configParams))
            {
                Helper.WriteToApplicationLog("Navigating to '" + url + "?" + configParams + "'", EventLogEntryType.Information, FullLogging);

                webView1.Navigate(url + "?" + configParams);
            }
        }

        /// <summary>
        /// Builds a single argument, objectId:type:cookie:relationships:x&amp;y, for the page's
        /// NavigateToObject. With no type and both coordinates, the cookie is the literal "null"
        /// and relationships are "{}", for example "42::null:{}:10&amp;20". With a type, the
        /// encoded relationships and the stored cookie are used. Otherwise nothing is sent.
        /// </summary>
        public void NavigateToObjectID(string objectId, string externalObjectType, string xCoordinate, string yCoordinate)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(externalObjectType) && !(string.IsNullOrWhiteSpace(xCoordinate) || string.IsNullOrWhiteSpace(yCoordinate)))
                {
                    const string EMPTY_RELATIONSHIPS = "{}";
                    const string NO_COOKIE = "null";

                    string[] paramString =
                        {
                    objectId + ":" + externalObjectType + ":" + NO_COOKIE + ":" + EMPTY_RELATIONSHIPS + ":" + xCoordinate + "&" + yCoordinate
                };

                    Helper.WriteToApplicationLog("Navigating to ObjectID '" + paramString[0] + "'", EventLogEntryType.Information, FullLogging);

                    // The script call is not awaited, so its result and any script error are not
                    // observed here.
                    webView1.InvokeScriptAsync("NavigateToObject", paramString);
                }
                else if (!string.IsNullOrWhiteSpace(externalObjectType))
                {
                    var relationshipAsString = WebUtility.UrlEncode(Configuration.GetRelationshipAsString(externalObjectType, out object relationships));

                    string cookieToken = GetCookieValueFromManager(ArcGISCookieName, Configuration.portalUrl);
                    // A missing cookie is sent as the literal "null", which keeps the field
                    // positions fixed for the page.
                    cookieToken = cookieToken == null ? "null" : cookieToken;
                    string[] paramString =
                        {
                    objectId + ":" + externalObjectType + ":" + cookieToken + ":" + relationshipAsString + ":" + xCoordinate + "&" + yCoordinate
                };

                    // This log line leaves out the cookie token and the relationships.
                    Helper.WriteToApplicationLog("Navigating to ObjectID '" + objectId + ":" + externalObjectType + ":" + xCoordinate + "&" + yCoordinate + "'", EventLogEntryType.Information, FullLogging);

                    webView1.InvokeScriptAsync("NavigateToObject", paramString);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when saveAuthenticationCookie is off or no cookie for the uri has this
        /// name; the first exact name match wins.
        /// </summary>
        private string GetCookieValueFromManager(string cookieName, string uri)
        {
            try
            {
                if (Configuration.saveAuthenticationCookie)
                {
                    var hostPartOfUri = new Uri(uri);
                    using (var httpFilter = new HttpBaseProtocolFilter())
                    {
                        var allCookies = httpFilter.CookieManager.GetCookies(hostPartOfUri);

                        var desiredCookie = allCookies.Where(x => x.Name.Equals(cookieName)).FirstOrDefault();
                        Helper.WriteToApplicationLog("Found cookie '" + desiredCookie?.Name + "'", EventLogEntryType.Information, FullLogging);

                        return desiredCookie?.Value;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Forwards the target string as the sender of OnMapClicked, and does nothing when no
        /// handler is attached.
        /// </summary>
        public void MapClicked(string pObjectId)
        {
            OnMapClicked?.Invoke(pObjectId, null);
        }
    }

    /// <summary>
    /// Shape of the JSON that ScriptNotify deserializes, with the command name and a
    /// string-to-string map of its parameters such as target, token or error.
    /// </summary>
    public class NotificationCommand
    {
        public string command { get; set; }
        public Dictionary<string, string> parameters { get; set; }

    }

    public class Params
    {
        public Params()
        {
        }
    }
}
