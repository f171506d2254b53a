/*
 * Streams a single HTTP download to a local file in 80 KB chunks and publishes its progress
 * through static fields of MainClass, which the loading dialog reads. Before it runs,
 * MainClass.httpClient must already exist, and the cancelPacking flag is checked once for each
 * chunk.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using ModInstallerData;

namespace ModInstallerData2
{
    public static class FileDownloader
    {
        /// <summary>Downloads <paramref name="url"/> into <paramref name="localFile"/>, moving the loading dialog's progress; stops when cancelled.</summary>
        public static async Task DownloadFile(string url, string localFile, string displayName)
        {
            using HttpResponseMessage response = await MainClass.httpClient!.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            // A non-success status throws here, before the local file is created.
            response.EnsureSuccessStatusCode();
            // The total is 0 when the server sends no Content-Length, and then progressValue is
            // never updated.
            long total = response.Content.Headers.ContentLength ?? 0;
            using Stream input = await response.Content.ReadAsStreamAsync();
            using FileStream output = File.Create(localFile);
            byte[] buffer = new byte[81920];
            long done = 0;
            int read;
            // The display name is published before any bytes arrive, so the dialog shows it for
            // the whole transfer.
            MainClass.updaterFile = displayName;
            while ((read = await input.ReadAsync(buffer)) > 0)
            {
                if (SharedFunctions.cancelPacking)
                {
                    Logging.Write("Download cancelled: " + url);
                    // When cancelled, the method returns without throwing, and the bytes written
                    // so far stay in localFile.
                    return;
                }
                await output.WriteAsync(buffer.AsMemory(0, read));
                done += read;
                if (total > 0)
                {
                    // For example, 40,000 of 4,000,000 bytes gives 1.0. Math.Max keeps the value
                    // at 1 or more once data flows.
                    MainClass.progressValue = Math.Max(1, done * 100.0 / total);
                }
            }
        }
    }
}
