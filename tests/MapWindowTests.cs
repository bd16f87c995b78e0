/*
 * Opens EdgeWebView windows over the stub WebView and checks the window's side of the page through
 * the stub's recorded state: Source, DocumentText and ScriptCalls, plus NotifyFromPage to play the
 * page's messages. Each test builds its own window from Settings and disposes it. Cookies set in
 * one test stay in the process-wide stub cookie store, so the token tests use their own portal
 * hosts. Logging is checked through ApplicationLog, which the whole test assembly shares and runs
 * one test at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EdgeBrowser;
using MFiles.ArcGIS.Desktop.AddIn.Configuration;
using Microsoft.Toolkit.Forms.UI.Controls;
using Xunit;

namespace Tests
{
    public class MapWindowTests
    {
        /// <summary>
        /// The percent-encoded form of the JSON that GetRelationshipAsString gives for the Parcels
        /// relationship in ConfigurationTests; it is how the relationship appears in addresses and
        /// script arguments.
        /// </summary>
        private const string ParcelsJson = "%7B%22externalType%22%3A%22Parcels%22%2C%22webmapId%22%3A%22w1%22%2C%22viewId%22%3A101%7D";

        /// <summary>
        /// The stub cookie store is one static container for the process, so a token stored in one
        /// test would otherwise show up in another with the same portal host; passing a distinct
        /// host keeps each test's cookies apart. openMapAutomatically is false here, so windows
        /// start hidden unless a test turns it on.
        /// </summary>
        private static Configuration Settings(string portalHost = "portal.example")
        {
            return new Configuration
            {
                portalUrl = "https://" + portalHost + "/arcgis",
                clientID = "abc",
                objectTypeRelationships = new List<RelationShip> { new RelationShip { webmapId = "w1", viewId = 101, externalType = "Parcels" } },
                openMapAutomatically = false,
                saveAuthenticationCookie = true,
                licenceValid = true
            };
        }

        /// <summary>
        /// Relies on the web view being the window's first child control; a control added ahead of
        /// it would make this cast throw.
        /// </summary>
        private static WebView Browser(EdgeWebView window)
        {
            return (WebView)window.Controls[0];
        }

        [Fact]
        public void WindowTakesTheRightHalfAndShowsWhenOpenedAutomatically()
        {
            var configuration = Settings();
            configuration.openMapAutomatically = true;
            using (var shown = new EdgeWebView(configuration, false, IntPtr.Zero))
            using (var hidden = new EdgeWebView(Settings(), false, IntPtr.Zero))
            {
                // Expects the right half of the first screen, for example 1920 by 1080 at Y 0
                // gives X 960, Y 0, width 960 and height 1080.
                var screen = Screen.AllScreens[0].Bounds;
                Assert.Equal(new Rectangle(screen.Width / 2, screen.Y, screen.Width / 2, screen.Height), shown.Bounds);
                Assert.True(shown.Visible);
                Assert.False(hidden.Visible);
            }
        }

        [Fact]
        public void ClosingHidesTheWindowAndCloseViewDisposesIt()
        {
            var configuration = Settings();
            configuration.openMapAutomatically = true;
            var window = new EdgeWebView(configuration, false, IntPtr.Zero);

            // Close is expected only to hide the window: it stays undisposed and can still
            // navigate, and only CloseView disposes it.
            window.Close();
            Assert.False(window.Visible);
            Assert.False(window.IsDisposed);
            window.Navigate("https://dashboard.example/map.html");
            Assert.Equal("https", Browser(window).Source.Scheme);

            window.CloseView();
            Assert.True(window.IsDisposed);
        }

        [Fact]
        public void WithoutLicenceTheNoticeIsShownInsteadOfTheMap()
        {
            var configuration = Settings();
            configuration.licenceValid = false;
            using (var window = new EdgeWebView(configuration, false, IntPtr.Zero))
            {
                // With no valid licence, the notice goes in through NavigateToString, and Source
                // stays at about:blank, so the dashboard is never opened.
                window.Navigate("https://dashboard.example/map.html");

                Assert.Contains("The map can't be shown because there's no ArcGIS add-in license", Browser(window).DocumentText);
                Assert.Equal("about:blank", Browser(window).Source.OriginalString);
            }
        }

        [Fact]
        public void NavigateSendsTheSettingsOnceForTheSameAddress()
        {
            using (var window = new EdgeWebView(Settings(), false, IntPtr.Zero))
            {
                var navigations = 0;
                Browser(window).NavigationCompleted += (sender, args) => navigations++;

                // The second call to the same address causes no new navigation, which is why
                // NavigationCompleted counts one. The address gets portalUrl, clientID and,
                // wrapped in encoded brackets, every relationship as a query string.
                window.Navigate("https://dashboard.example/map.html");
                window.Navigate("https://dashboard.example/map.html");

                Assert.Equal("https://dashboard.example/map.html?portalUrl=https%3A%2F%2Fportal.example%2Farcgis&clientID=abc&relationship=%5B" + ParcelsJson + "%5D",
                    Browser(window).Source.OriginalString);
                Assert.Equal(1, navigations);
            }
        }

        [Fact]
        public void ObjectWithCoordinatesOnlyIsSentWithoutCookieOrRelationship()
        {
            using (var window = new EdgeWebView(Settings(), false, IntPtr.Zero))
            {
                // The first call has coordinates but no type. The second has neither, and the test
                // expects it to make no script call at all.
                window.NavigateToObjectID("12", "", "100", "200");
                window.NavigateToObjectID("13", "", "", "");

                // The expected argument is id, type, token, relationship and the x&y pair, joined
                // by colons. A missing type gives an empty field, a null token and an unencoded
                // "{}".
                Assert.Equal(new[] { "NavigateToObject(12::null:{}:100&200)" }, Browser(window).ScriptCalls);
            }
        }

        [Fact]
        public void TypedObjectCarriesTheTokenSetByThePageAndItsRelationship()
        {
            using (var window = new EdgeWebView(Settings("cookies.example"), false, IntPtr.Zero))
            {
                // The first call comes before the page sends a token, so it carries null. The
                // SetCookie message stores "tok", and the second call carries it. Empty
                // coordinates leave just "&".
                window.NavigateToObjectID("12", "Parcels", "", "");
                Browser(window).NotifyFromPage("{\"command\":\"SetCookie\",\"parameters\":{\"token\":\"tok\"}}");
                window.NavigateToObjectID("12", "Parcels", "", "");

                Assert.Equal(new[] { "NavigateToObject(12:Parcels:null:" + ParcelsJson + ":&)", "NavigateToObject(12:Parcels:tok:" + ParcelsJson + ":&)" },
                    Browser(window).ScriptCalls);
            }
        }

        [Fact]
        public void TokenIsNeitherStoredNorSentWhenSavingCookiesIsOff()
        {
            var configuration = Settings("nocookies.example");
            configuration.saveAuthenticationCookie = false;
            using (var window = new EdgeWebView(configuration, false, IntPtr.Zero))
            {
                // The page still sends a token, but with saveAuthenticationCookie off the call is
                // expected to carry null. An unknown type, Roads, gives the encoded empty object
                // %7B%7D.
                Browser(window).NotifyFromPage("{\"command\":\"SetCookie\",\"parameters\":{\"token\":\"tok\"}}");
                window.NavigateToObjectID("12", "Roads", "1", "2");

                Assert.Equal(new[] { "NavigateToObject(12:Roads:null:%7B%7D:1&2)" }, Browser(window).ScriptCalls);
            }
        }

        [Fact]
        public void MapClickRaisesTheTargetWithTheViewOfItsType()
        {
            using (var window = new EdgeWebView(Settings(), false, IntPtr.Zero))
            {
                var clicked = new List<object>();
                window.OnMapClicked += (sender, args) => clicked.Add(sender);

                // The sender expected by OnMapClicked is the target, a space, then a colon and the
                // view id when the type has a relationship: "12:Parcels" gives "12:Parcels :101".
                // An unknown type gives just the target and the trailing space.
                Browser(window).NotifyFromPage("{\"command\":\"NavigateToObj\",\"parameters\":{\"target\":\"12:Parcels\"}}");
                Browser(window).NotifyFromPage("{\"command\":\"NavigateToObj\",\"parameters\":{\"target\":\"12:Other\"}}");

                Assert.Equal(new object[] { "12:Parcels :101", "12:Other " }, clicked);
            }
        }

        [Fact]
        public void PageMessagesAreLoggedAndMalformedOnesAreErrorsWithTheirText()
        {
            // Full logging is on, so the ReportMessage error is logged as information. The log is
            // cleared after the window is built, so the three expected entries come only from
            // these notifications.
            using (var window = new EdgeWebView(Settings(), true, IntPtr.Zero))
            {
                ApplicationLog.Clear();
                Browser(window).NotifyFromPage("{\"command\":\"ReportMessage\",\"parameters\":{\"error\":\"layer failed\"}}");
                Browser(window).NotifyFromPage("{not json");
                Browser(window).NotifyFromPage("{\"command\":\"NavigateToObj\",\"parameters\":{}}");

                var entries = ApplicationLog.Entries();
                Assert.Equal(3, entries.Length);
                Assert.Equal("Information: layer failed", entries[0]);
                // A message that is not JSON, or one with no target, is expected as an Error entry
                // that starts with the exception's type name and ends with a blank line followed
                // by the raw message text.
                Assert.StartsWith("Error: Newtonsoft.Json.JsonReaderException", entries[1]);
                Assert.EndsWith("\n\n{not json", entries[1]);
                Assert.StartsWith("Error: System.Collections.Generic.KeyNotFoundException", entries[2]);
                Assert.EndsWith("\n\n{\"command\":\"NavigateToObj\",\"parameters\":{}}", entries[2]);
            }
        }
    }
}
