/*
 * Checks the Azure blob helpers and the Taxprep readers built on them, using blobs each test
 * uploads to the misc container. The constructor and Dispose both delete misc, so each test starts
 * without it. Upload creates the container when needed and overwrites the blob.
 */
using System;
using System.IO;
using System.Text;
using Azure.Storage.Blobs;
using MITEMEX.Azure;
using MITEMEX.Properties;
using MITEMEX.Taxprep;
using MITEMEX.Utils;
using Xunit;

namespace MITEMEX.Tests
{
    // Runs against the storage emulator that Settings.TaxprepPlusSAS points at (azurite on
    // 127.0.0.1, started by .ci/run); each test makes and removes its own containers.
    public class BlobStorageTests : IDisposable
    {
        private readonly BlobServiceClient service = new BlobServiceClient(Settings.Default.TaxprepPlusSAS);

        public BlobStorageTests()
        {
            service.GetBlobContainerClient("misc").DeleteIfExists();
        }

        public void Dispose()
        {
            service.GetBlobContainerClient("misc").DeleteIfExists();
        }

        private void Upload(string container, string blob, string text)
        {
            var client = service.GetBlobContainerClient(container);
            client.CreateIfNotExists();
            client.GetBlobClient(blob).Upload(new MemoryStream(Encoding.UTF8.GetBytes(text)), true);
        }

        [Fact]
        public void TheSupportedVersionsListBuildsTheInstallations()
        {
            // With no supported_versions.json uploaded, the installer lists no installations.
            Assert.Empty(new Taxprep.WindowsInstaller().TaxprepInstallations);

            Guid productId = Guid.NewGuid();
            Upload("misc", "supported_versions.json", "[{\"ProductID\":\"" + productId + "\",\"NameSpace\":\"t1_taxprep_2023\"}]");
            var installer = new Taxprep.WindowsInstaller();

            Assert.Null(installer.LastError);
            TaxprepInstallation installation = Assert.Single(installer.TaxprepInstallations);
            Assert.Equal(productId, installation.ProductID);
            // The product name is built from the namespace: t1_taxprep_2023 becomes taxprep t1
            // 2023, with the first two parts swapped and all three joined by spaces.
            Assert.Equal("taxprep t1 2023", installation.ProductName);
        }

        [Fact]
        public void AnUnusableStorageSettingIsReportedAsLastError()
        {
            string saved = Settings.Default.TaxprepPlusSAS;
            // Settings.Default is shared across tests, so the original setting is restored in
            // finally even when the assertion fails.
            Settings.Default["TaxprepPlusSAS"] = "not a connection string";
            try
            {
                Assert.NotNull(new Taxprep.WindowsInstaller().LastError);
            }
            finally
            {
                Settings.Default["TaxprepPlusSAS"] = saved;
            }
        }

        [Fact]
        public void TheHardCodedValuesGiveAFirmItsFirmId()
        {
            Upload("misc", "hardcoded_values.json",
                "{\"firm-1\":{\"comment\":\"test\",\"hardCodedValues\":{\"FirmId\":\"F-001\"}}}");

            // A firm listed in hardcoded_values.json gives its value, and an unlisted firm gets
            // the default passed in.
            Assert.Equal("F-001", HardCodedHandler.ResolveValue("firm-1", "FirmId", "none"));
            Assert.Equal("none", HardCodedHandler.ResolveValue("firm-2", "FirmId", "none"));
        }

        [Fact]
        public void BlobsReadAsTextOrStreamAndAbsentOnesAsNull()
        {
            Upload("misc", "note.txt", "hello");
            var misc = service.GetBlobContainerClient("misc");

            Assert.True(misc.AzureAvailable());
            Assert.Equal("hello", misc.GetBlobText("note.txt"));
            // The stream holds the five UTF-8 bytes of hello. A missing blob reads as null text,
            // and a missing container is reported unavailable and gives a null stream.
            Assert.Equal(5, misc.GetBlobStream("note.txt").Length);
            Assert.Null(misc.GetBlobText("absent.txt"));
            Assert.False(service.GetBlobContainerClient("absent-container").AzureAvailable());
            Assert.Null(service.GetBlobContainerClient("absent-container").GetBlobStream("note.txt"));
        }
    }
}
