using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EdgeBrowser;
using MFiles.ArcGIS.Desktop.AddIn.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using Newtonsoft.Json;

namespace Example
{
    /// <summary>
    /// Plays both hosts: the server, which loads the vault application, and the desktop client,
    /// which opens the map window with the configuration that the vault serves.
    /// Usage: Example.exe configuration.json objectId externalType x y
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var vault = new Vault { ConfigurationJson = File.ReadAllText(args[0]) };
            var application = new VaultApplication();
            typeof(VaultApplication).GetMethod("InitializeApplication", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(application, new object[] { vault });
            application.StartOperations(vault);
            var extensionMethod = typeof(VaultApplication).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(m => m.GetCustomAttribute<VaultExtensionMethodAttribute>()?.Name == "GetArcGisConfiguration");
            var reply = (string)extensionMethod.Invoke(application, new object[] { new EventHandlerEnvironment() });
            Console.WriteLine("GetArcGisConfiguration: " + reply);

            var configuration = new Configuration();
            try
            {
                configuration = JsonConvert.DeserializeObject<Configuration>(reply);
                configuration.licenceValid = true;
            }
            catch (JsonException)
            {
                // Not JSON: the bare licence status, so the map stays unlicensed.
            }

            var window = new EdgeWebView(configuration, configuration.fullLogging, IntPtr.Zero);
            window.OnMapClicked += (sender, e) => Console.WriteLine("OnMapClicked: " + sender);
            window.Navigate(configuration.dashboardUrl);
            window.NavigateToObjectID(args[1], args[2], args[3], args[4]);
            // Closing only hides the window; the client then really closes it.
            window.VisibleChanged += (sender, e) =>
            {
                if (!window.Visible)
                {
                    window.BeginInvoke(new Action(window.CloseView));
                }
            };
            Application.Run(window);
        }
    }
}
