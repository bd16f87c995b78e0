/*
 * Drives the vault application the way the stub server would: it calls the non-public
 * InitializeApplication through reflection from chosen working folders, then runs StartOperations
 * and the GetArcGisConfiguration extension method. Results are read back from the shared
 * Application event log and the stub vault's InstalledApplications list. With the stub licence
 * manager refusing, the licence test expects one logged error and the status name as the method's
 * reply.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using MFiles.ArcGIS.Desktop.AddIn.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using Xunit;

namespace Tests
{
    public class VaultApplicationTests
    {
        private const string Package = "ArcGIS Add-In for M-Files Desktop.zip";

        private static string[] InitializeIn(string folder, Vault vault)
        {
            // CurrentDirectory belongs to the whole process, so it is restored in finally even
            // when Invoke throws. Tests in this assembly run one at a time, so no other test sees
            // the changed folder.
            var workingFolder = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            try
            {
                ApplicationLog.Clear();
                typeof(VaultApplication).GetMethod("InitializeApplication", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(new VaultApplication(), new object[] { vault });
                return ApplicationLog.Entries();
            }
            finally
            {
                Environment.CurrentDirectory = workingFolder;
            }
        }

        [Fact]
        public void PackageIsInstalledFromTheWorkingFolderAndProblemsAreLogged()
        {
            var root = Path.Combine(Path.GetTempPath(), "vault-tests-" + Guid.NewGuid());
            var withPackage = Path.Combine(root, "package");
            Directory.CreateDirectory(withPackage);
            // An empty archive is still a valid zip, so it is enough for the stub's
            // InstallCustomApplication to accept it.
            ZipFile.Open(Path.Combine(withPackage, Package), ZipArchiveMode.Create).Dispose();
            var notZip = Path.Combine(root, "broken");
            Directory.CreateDirectory(notZip);
            File.WriteAllText(Path.Combine(notZip, Package), "not a zip");
            var vault = new Vault();

            Assert.Empty(InitializeIn(withPackage, vault));
            // InitializeIn creates the empty folder itself, so the package file is simply absent
            // there and a single error entry naming it is expected.
            Assert.Equal(new[] { "Error: File: " + Package + " does not exist." }, InitializeIn(Path.Combine(root, "empty"), vault));
            // The stub's ZipFile.OpenRead throws on the text file, and that failure is expected as
            // exactly one error entry.
            Assert.StartsWith("Error: ", Assert.Single(InitializeIn(notZip, vault)));
            // Only the first call installs anything, since the stub adds the full path only after
            // the archive opens.
            Assert.Equal(new[] { Path.Combine(withPackage, Package) }, vault.CustomApplicationManagementOperations.InstalledApplications);
        }

        [Fact]
        public void RefusedLicenceIsLoggedAndTheConfigurationMethodAnswersItsStatus()
        {
            var vault = new Vault { ConfigurationJson = "{\"portalUrl\":\"https://portal.example/arcgis\"}" };
            var application = new VaultApplication();
            ApplicationLog.Clear();

            application.StartOperations(vault);
            // Only non-public instance methods are searched, so the extension method is expected
            // to be non-public. Single throws if no method carries that name, or more than one
            // does.
            var reply = typeof(VaultApplication).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(m => m.GetCustomAttribute<VaultExtensionMethodAttribute>()?.Name == "GetArcGisConfiguration")
                .Invoke(application, new object[] { new EventHandlerEnvironment() });

            Assert.Equal(new[] { "Error: Application is in an unexpected state: MFApplicationLicenseStatusNotInstalled." }, ApplicationLog.Entries());
            Assert.Equal("https://portal.example/arcgis", application.Configuration.portalUrl);
            // The reply is the licence status name, not configuration JSON. Program takes a reply
            // that is not JSON as meaning the map stays unlicensed.
            Assert.Equal("MFApplicationLicenseStatusNotInstalled", reply);
        }
    }
}
