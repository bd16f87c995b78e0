// Stand-in for the document-management server's API (MFilesAPI): a vault that holds the
// application's configuration JSON and installs application packages, and the enums that the
// vault application reads.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace MFilesAPI
{
    public enum MFApplicationLicenseStatus
    {
        MFApplicationLicenseStatusNotInstalled,
        MFApplicationLicenseStatusValid,
        MFApplicationLicenseStatusTrial,
        MFApplicationLicenseStatusInvalid,
        MFApplicationLicenseStatusExpired
    }

    public enum MFVaultAccess
    {
        MFVaultAccessNone = 0
    }

    public class Vault
    {
        /// <summary>The vault application's configuration as JSON; null when none is saved.</summary>
        public string ConfigurationJson { get; set; }

        public VaultCustomApplicationManagementOperations CustomApplicationManagementOperations { get; } = new VaultCustomApplicationManagementOperations();
    }

    public class VaultCustomApplicationManagementOperations
    {
        /// <summary>Full paths of the packages installed into the vault.</summary>
        public List<string> InstalledApplications { get; } = new List<string>();

        /// <summary>Opens the package as a zip archive, which throws when it is not one.</summary>
        public void InstallCustomApplication(string applicationPath)
        {
            using (var package = ZipFile.OpenRead(applicationPath))
            {
                InstalledApplications.Add(Path.GetFullPath(applicationPath));
            }
        }
    }
}
