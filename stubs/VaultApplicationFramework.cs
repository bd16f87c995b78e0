// Stand-in for the vault application framework (MFiles.VAF, MFiles.VAF.Core, MFiles.VAF.Common,
// MFiles.VAF.Configuration). The licence manager is a stand-in too: it decodes nothing and always
// refuses, so its status is MFApplicationLicenseStatusNotInstalled.
using System;
using System.Diagnostics;
using MFilesAPI;
using Newtonsoft.Json;

namespace MFiles.VAF
{
    public class LicenseContentBase
    {
    }

    public class LicenseDecoder
    {
        public enum EncMode
        {
            Mixed
        }

        public LicenseDecoder(EncMode mode)
        {
        }

        public string MainKey { get; set; }
        public string AltKey { get; set; }
    }

    public class LicenseManagerBase<TContent> where TContent : LicenseContentBase
    {
        public LicenseManagerBase(LicenseDecoder decoder)
        {
        }

        public MFApplicationLicenseStatus LicenseStatus { get; private set; }

        /// <summary>No licence server can be had here, so the evaluation always refuses.</summary>
        public void Evaluate(Vault vault, bool throwOnError)
        {
            LicenseStatus = MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled;
        }
    }
}

namespace MFiles.VAF.Core
{
    public abstract class ConfigurableVaultApplicationBase<TConfiguration> where TConfiguration : new()
    {
        public TConfiguration Configuration { get; protected set; }
        public VAF.LicenseManagerBase<VAF.LicenseContentBase> License { get; protected set; }
        public virtual string EventSourceIdentifier => GetType().Name;

        /// <summary>Loads the configuration from the vault, a new one where the vault holds none.</summary>
        public virtual void StartOperations(Vault vaultPersistent)
        {
            Configuration = vaultPersistent.ConfigurationJson == null
                ? new TConfiguration()
                : JsonConvert.DeserializeObject<TConfiguration>(vaultPersistent.ConfigurationJson);
        }

        protected virtual void InitializeApplication(Vault vault)
        {
        }
    }
}

namespace MFiles.VAF.Common
{
    public class EventHandlerEnvironment
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class VaultExtensionMethodAttribute : Attribute
    {
        public VaultExtensionMethodAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public MFVaultAccess RequiredVaultAccess { get; set; }
    }

    public static class MFUtils
    {
        public static bool IsValidLicenseStatus(MFApplicationLicenseStatus status)
        {
            return status == MFApplicationLicenseStatus.MFApplicationLicenseStatusValid
                || status == MFApplicationLicenseStatus.MFApplicationLicenseStatusTrial;
        }
    }

    /// <summary>Writes to the Application event log, creating the source when it is missing.</summary>
    public static class SysUtils
    {
        private const string DefaultSource = "VaultApplication";

        public static void ReportToEventLog(string message, EventLogEntryType type)
        {
            Write(DefaultSource, message, type);
        }

        public static void ReportInfoToEventLog(string message)
        {
            Write(DefaultSource, message, EventLogEntryType.Information);
        }

        public static void ReportErrorToEventLog(string message)
        {
            Write(DefaultSource, message, EventLogEntryType.Error);
        }

        public static void ReportErrorToEventLog(string source, string message)
        {
            Write(source, message, EventLogEntryType.Error);
        }

        private static void Write(string source, string message, EventLogEntryType type)
        {
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, "Application");
            }
            EventLog.WriteEntry(source, message, type);
        }
    }
}

namespace MFiles.VAF.Configuration
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonConfEditorAttribute : Attribute
    {
        public string Label { get; set; }
        public bool IsRequired { get; set; }
        public object DefaultValue { get; set; }
        public string HelpText { get; set; }
        public bool Hidden { get; set; }
    }
}
