/*
 * Defines the settings an administrator edits for the vault application, and the vault application
 * that checks its license, installs the desktop client package and serves those settings to
 * clients. On start the license is evaluated before the base start-up runs, so the status is
 * already known when a client calls the extension method. That method returns the configuration as
 * indented JSON, or only the license status name when the status is not accepted. Relationship
 * entries pair an external layer name with a web map and a view, and GetRelationshipAsString looks
 * them up by exact name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Core;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MFiles.ArcGIS.Desktop.AddIn.Configuration
{
    /// <summary>
    /// Json.NET honours the data contract opt-in, so only members marked DataMember appear in the
    /// JSON that clients receive; the JsonConfEditor arguments give each setting its label, default
    /// and help text in the configuration editor.
    /// </summary>
    [DataContract()]
    public class Configuration
    {
      
        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Logging", IsRequired = false, DefaultValue = false, HelpText = "If set to true, additional log entries are written into the Windows Application Event log on the client machine.")]
        public bool fullLogging = false;

        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "ArcGIS URL", IsRequired = false, DefaultValue = "", HelpText = "The URL to be used in ArcGIS Portal or ArcGIS Online.")]
        public string portalUrl { get; set; }

        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Client ID", IsRequired = false, DefaultValue = "", HelpText = "The Client ID is needed to authenticate the user against ArcGIS. To get the Client ID, you must register an application in the ArcGIS Portal. In ArcGIS Online or Portal, you can find the information from application settings under AppRegistration > Registered Info." )]
        public string clientID { get; set; }

        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Object ID Field", IsRequired = false, DefaultValue = "", HelpText = "If set, overrides Object ID Field of the ArcGIS layer and defines the field in the ArcGIS layer to be used as Object ID.")]
        public string objectIdField { get; set; }

        /// <summary>
        /// Can be null when no relationships are configured, and GetRelationshipAsString handles
        /// that case in both of its branches.
        /// </summary>
        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Object Type Relationships", IsRequired = false, DefaultValue = "", HelpText = "Configuration that represents relationships from M-Files objects to ArcGIS Web Maps. Each external object type in M-Files can have a specific web map that will be shown when that M-Files object is selected.")]
        public List<RelationShip> objectTypeRelationships { get; set; }

        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Token Endpoint", IsRequired = false, DefaultValue = "", HelpText = "The token endpoint from where the received authorization code can be exchanged into an access token.")]
        public string tokenEndpoint { get; set; }

        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Widgets", IsRequired = false, DefaultValue = "", HelpText = "The ArcGIS widgets to be shown on map.", Hidden = true)]
        public string widgets { get; set; }

        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Dashboard URL", IsRequired = false, HelpText = "", DefaultValue = "https://dashboard.example/desktop_add-in/dashboard.html")]
        public string dashboardUrl = "https://dashboard.example/desktop_add-in/dashboard.html";

        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Default Basemap", IsRequired = false, DefaultValue = "topo", HelpText = "If the selected M-Files object has X and Y coordinates available in the metadata, but the object does not have a \"web map relationship\" configured, a default map will be drawn, and the object will be shown on the map. DefaultBaseMap defines the used base map for such objects.")]
        public string defaultBaseMap = "topo";

        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Default Basemap Scale", IsRequired = false, DefaultValue = 50000, HelpText = "The default scale for default map. For example, 50000 stands for a 1:50000 scale on map.")]
        public int defaultBaseMapScale = 50000;

        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Open Map Automatically", IsRequired = false, DefaultValue = true, HelpText = "If set to true, the map window opens automatically when logging into M-Files Desktop.")]
        public bool openMapAutomatically = true;

        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "Save Authentication Cookie", IsRequired = false, DefaultValue = false, HelpText = "If set to true, the ArcGIS sign-in token is stored on the client machine and handed back to the map when an object is shown.")]
        public bool saveAuthenticationCookie = false;

        /// <summary>
        /// Set on the desktop from the vault's reply; never served.
        /// </summary>
        public bool licenceValid;

        /// <summary>
        /// With an empty type, the JSON of all relationships, handed out as the list; with a type, the
        /// JSON of the relationship for that external type, or "{}" and null when there is none.
        /// </summary>
        public string GetRelationshipAsString(string externalType, out object relationships)
        {
            // Null and empty both take this branch; a null list serializes to the text null, not
            // to an empty array, and the out value is then null as well.
            if (string.IsNullOrEmpty(externalType))
            {
                relationships = objectTypeRelationships;
                return JsonConvert.SerializeObject(objectTypeRelationships);
            }

            // Matching uses string equality, so it is exact and case-sensitive; if two entries
            // share an external type the first one wins, and a null list yields null through the
            // null-conditional operator.
            relationships = objectTypeRelationships?.FirstOrDefault(x => x.externalType == externalType);
            return relationships == null ? "{}" : JsonConvert.SerializeObject(relationships);
        }
    }

    [DataContract()]
    public class RelationShip
    {
        
        [DataMember()]
        [JsonConfEditor(Label = "ArcGIS Web Map ID", IsRequired = true, DefaultValue = null, HelpText = "The ID of an ArcGIS web map that is shown for the related M-Files object type.")]
        public string webmapId { get; set; }
        
        /// <summary>
        /// When this member is missing from the stored settings, the int stays at its default of 0.
        /// </summary>
        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "View ID", IsRequired = false, DefaultValue = null, HelpText = "The ID of an M-Files view that is shown for the related ArcGIS object. The view ID can be seen in M-Files Desktop. Select a view, right-click it, and select Properties.")]
        public int viewId { get; set; }
        
        [DataMember(IsRequired = false)]
        [JsonConfEditor(Label = "External Type", IsRequired = false, DefaultValue = "M-Files.default", HelpText = "Contains the ArcGIS layer name to which the M-Files object type is related to. For user interface interactions to work properly, also verify from M-Files Admin that the related M-Files object type contains the alias ArcGIS.<layer name>.alias, where the <layer name> is the ArcGIS layer name that can be found from, for example, the ArcGIS Feature Service layer specific details.")]
        public string externalType = "M-Files.default";
    }

    /// <summary>
    /// The base class holds the Configuration instance that GetArcGisConfiguration serializes and
    /// that StartOperations hands on to through the base call.
    /// </summary>
    public class VaultApplication : ConfigurableVaultApplicationBase<Configuration>
    {
        /// Initialize constructor.
        public VaultApplication()
        {
            try
            {
                // The decoder is given a main and an alternate key before the license manager is
                // built from it; any exception here is only written to the event log, so
                // construction still completes.
                var dec = new LicenseDecoder(LicenseDecoder.EncMode.Mixed);
                dec.MainKey =
                    @"<RSAKeyValue>LICENSE_MAIN_KEY_PLACEHOLDER</RSAKeyValue>";
                dec.AltKey =
                    @"<RSAKeyValue>LICENSE_ALT_KEY_PLACEHOLDER</RSAKeyValue>";
                this.License = new LicenseManagerBase<LicenseContentBase>(dec);
            }
            catch (Exception e)
            {
                MFiles.VAF.Common.SysUtils.ReportErrorToEventLog(EventSourceIdentifier, e.Message);
            }
        }

        public override void StartOperations(MFilesAPI.Vault vaultPersistent)
        {
            // This evaluation must come before the status is read below and before the base
            // start-up, because GetArcGisConfiguration checks the resulting status on every call.
            this.License.Evaluate(vaultPersistent, false);
            
            switch (this.License.LicenseStatus)
            {
                case MFApplicationLicenseStatus.MFApplicationLicenseStatusValid: MFiles.VAF.Common.SysUtils.ReportInfoToEventLog("Application is licensed."); break;
                case MFApplicationLicenseStatus.MFApplicationLicenseStatusTrial: MFiles.VAF.Common.SysUtils.ReportToEventLog("Application is running in a trial mode.", EventLogEntryType.Warning); break;
                // Every status other than valid or trial is logged as an error, but start-up
                // carries on to the base call regardless.
                default:
                    MFiles.VAF.Common.SysUtils.ReportToEventLog($"Application is in an unexpected state: {this.License.LicenseStatus}.", EventLogEntryType.Error);
                    break;
            }
            base.StartOperations(vaultPersistent);
        }



        /// <summary>
        /// Clients can call this without any particular vault access right. The result is either
        /// indented configuration JSON or, when the license status is not accepted, just the status
        /// name, so the caller has to tell the two apart.
        /// </summary>
        [MFiles.VAF.Common.VaultExtensionMethod("GetArcGisConfiguration", RequiredVaultAccess = MFVaultAccess.MFVaultAccessNone)]
        private string GetArcGisConfiguration(MFiles.VAF.Common.EventHandlerEnvironment env)
        {
            if (!MFiles.VAF.Common.MFUtils.IsValidLicenseStatus(this.License.LicenseStatus))
                return this.License.LicenseStatus.ToString();

            return JsonConvert.SerializeObject(this.Configuration, Formatting.Indented);
        }

        protected override void InitializeApplication(MFilesAPI.Vault vault)
        {
            try
            {
                // This is a relative name, so File.Exists resolves it against the current working
                // directory of the process.
                var filename = "ArcGIS Add-In for M-Files Desktop.zip";

                // Installs the bundled desktop client application into the vault; a missing file
                // is only logged and does not stop initialization.
                if (System.IO.File.Exists(filename))
                    vault.CustomApplicationManagementOperations.InstallCustomApplication(filename);
                else
                    MFiles.VAF.Common.SysUtils.ReportErrorToEventLog("File: " + filename + " does not exist.");

            }
            catch (Exception e)
            {
                // Install errors are logged rather than rethrown, so the base initialization below
                // still runs after a failed or skipped install.
                MFiles.VAF.Common.SysUtils.ReportErrorToEventLog(e.Message);
            }

            base.InitializeApplication(vault);
        }

    }
}
