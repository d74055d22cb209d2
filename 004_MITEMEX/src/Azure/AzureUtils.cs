/*
 * Extension methods on a blob container client: one loads a named blob into memory, one reads it
 * as text, and one checks whether the container can be reached. Errors and missing blobs come back
 * as null or false instead of exceptions.
 */
using Azure.Storage.Blobs;
using System.IO;

namespace MITEMEX.Azure
{
    public static class AzureUtils
    {
        public static MemoryStream GetBlobStream(this BlobContainerClient client, string blobName)
        {
            BlobClient blob = client.GetBlobClient(blobName);
            try
            {
                if (blob.Exists())
                {
                    MemoryStream stream = new();
                    blob.DownloadTo(stream);
                    // Rewinds after the download so the caller reads from the first byte.
                    stream.Position = 0;
                    return stream;
                }
            }
            catch
            {
                // An exception from the existence check or the download gives the same null as a
                // missing blob.
                return null;
            }

            return null;
        }

        public static string GetBlobText(this BlobContainerClient client, string blobName)
        {
            MemoryStream stream = GetBlobStream(client, blobName);
            if (stream == null) return null;

            stream.Position = 0;
            string retval;

            using (StreamReader sr = new StreamReader(stream))
            {
                retval = sr.ReadToEnd();
            }
            stream.Close();
            return retval;
        }

        public static bool AzureAvailable(this BlobContainerClient client)
        {
            try
            {
                return client.Exists();
            }
            catch
            {
                return false;
            }
        }
    }
}
