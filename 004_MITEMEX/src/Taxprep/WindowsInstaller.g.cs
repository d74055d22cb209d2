using System;
using System.Collections.ObjectModel;
using Azure.Storage.Blobs;
using Newtonsoft.Json;
using NLog;
using MITEMEX.Azure;
using MITEMEX.Properties;

namespace MITEMEX.Taxprep {
    public class WindowsInstaller {
        public Collection<TaxprepInstallation> TaxprepInstallations { get; } = new Collection<TaxprepInstallation>();

        public WindowsInstaller() {
            try {
                var containerClient = new BlobContainerClient(Settings.Default.TaxprepPlusSAS, "misc");
                var blobText = AzureUtils.GetBlobText(containerClient, "supported_versions.json");
                if (blobText != null)
                    TaxprepInstallations = JsonConvert.DeserializeObject<Collection<TaxprepInstallation>>(blobText, new JsonSerializerSettings {
                        TypeNameHandling = TypeNameHandling.None //Security on deserializing objects has a high priority than rest of the assembly
                    });
                else 
                    TaxprepInstallations = new Collection<TaxprepInstallation>();

                LastError = null;
            }
            catch (Exception ex) {
                LogManager.GetCurrentClassLogger().Log(LogLevel.Error, ex, "Error loading supported versions");
                LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, ex.Message);
                LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, ex.StackTrace);
                if (ex.InnerException != null) {
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, ex.InnerException.Message);
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, ex.InnerException.StackTrace);
                }

                LastError = ex;
            }
        }

        public Exception LastError { get; set; }
    } //end WindowsInstaller
}
