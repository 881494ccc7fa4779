using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VSGKit
{
    /// <summary>
    /// Installs contents one after the other: asks the service for the download address of each
    /// (signed detail request), downloads the archive and unpacks it into the folder of its kind.
    /// Progress runs over the whole run from 0 to 1, each content taking an equal share, half for
    /// the download and half for the unpacking. After a cancel the current and all later contents
    /// are skipped.
    /// </summary>
    public class VSGContentsInstaller
    {
        private readonly IVSGContentsInstallerDelegate installerDelegate;
        /// <summary>
        /// This is non-null exactly while a run is in progress. IsInstalling and the guard in
        /// Install both depend on that.
        /// </summary>
        private CancellationTokenSource? cancellation;

        public VSGContentsInstaller(IVSGContentsInstallerDelegate installerDelegate)
        {
            this.installerDelegate = installerDelegate;
        }

        public bool IsInstalling => cancellation != null;

        public void Cancel()
        {
            cancellation?.Cancel();
        }

        /// <summary>
        /// Only one run at a time; a second call while one runs throws
        /// VCSAlreadyDownloadTaskExistException. The delegate is told the outcome of every content
        /// once the run ends.
        /// </summary>
        public async Task Install(List<VCSContentDetail> products)
        {
            if (cancellation != null)
            {
                throw new VCSAlreadyDownloadTaskExistException();
            }
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;

            // A null list installs nothing, and the delegate is still told of completion with an
            // empty list.
            var items = (products ?? new List<VCSContentDetail>())
                .Select(detail => new VSGInstallItem(detail, new VSGInstallStatus(VSGInstallStatus.EnumVSGInstallStatus.NotInstalled)))
                .ToList();
            // Without a delegate the path table is empty, so every content fails as an unknown
            // kind.
            var installPaths = installerDelegate?.ContentsInstallGetInstallPathDictionary() ?? new Dictionary<string, string>();

            try
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Cancel is checked before each content. Once it is set, every remaining
                    // content is marked Skipped instead of being attempted.
                    if (token.IsCancellationRequested)
                    {
                        items[i].Status = new VSGInstallStatus(VSGInstallStatus.EnumVSGInstallStatus.Skipped);
                        continue;
                    }
                    // Example of the progress formula: with 4 contents, the third one half
                    // downloaded reports fraction 0.25, giving (2 + 0.25) / 4 = 0.5625.
                    int index = i;
                    int count = items.Count;
                    items[i].Status = await InstallContent(items[i].Detail, installPaths, token,
                        fraction => installerDelegate?.ContentsInstallProgressNotification(this, (index + fraction) / count)).ConfigureAwait(true);
                }
            }
            finally
            {
                // This runs even when an exception escapes, so a failed run does not block the
                // next Install. In that case ContentsInstallDidComplete is not called.
                cancellation.Dispose();
                cancellation = null;
            }

            installerDelegate?.ContentsInstallDidComplete(this, items);
        }

        private async Task<VSGInstallStatus> InstallContent(VCSContentDetail detail, Dictionary<string, string> installPaths, CancellationToken token, Action<float> progress)
        {
            // A content installs only if its kind maps to a non-empty folder in the path table.
            if (detail == null || detail.Kind == null || !installPaths.TryGetValue(detail.Kind, out var destination) || string.IsNullOrEmpty(destination))
            {
                return Failed(VSGFailReason.EnumVSGFailReason.Other, "unknown kind: " + detail?.Kind);
            }

            // Without a delegate an empty detail key is sent.
            var key = installerDelegate?.ContentsInstallGetDetailKey(detail.Drp) ?? new VCSContentDetailKey();
            var response = await VCSServerAPI.Shared().SendContentDetailRequest(new VCSContentDetailParam(detail.Id, key)).ConfigureAwait(true);
            // The detail request takes no token, so cancel is checked only after it returns, and
            // the content counts as skipped.
            if (token.IsCancellationRequested)
            {
                return new VSGInstallStatus(VSGInstallStatus.EnumVSGInstallStatus.Skipped);
            }
            if (response == null || response.IsFailure)
            {
                return new VSGInstallStatus(VSGInstallStatus.EnumVSGInstallStatus.Failed, FailReason(response?.Exception));
            }
            if (response.StatusResponse == null || !response.StatusResponse.IsSuccess)
            {
                return Failed(VSGFailReason.EnumVSGFailReason.Api, response.StatusResponse?.Code.ToString(CultureInfo.InvariantCulture));
            }
            if (response.Content == null || string.IsNullOrEmpty(response.Content.Url))
            {
                return Failed(VSGFailReason.EnumVSGFailReason.Api, "no download url");
            }

            // The archive gets a random name in the temp folder and is deleted in the finally
            // block whatever the outcome.
            string archivePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zip");
            try
            {
                // The download fills the first half of this content's share: download fraction 0.5
                // reports 0.25.
                var downloaded = await Download(response.Content.Url, archivePath, detail.FileSize, token, fraction => progress(fraction * 0.5f)).ConfigureAwait(true);
                if (downloaded != null)
                {
                    return downloaded.Value;
                }

                var zip = new VCSZip
                {
                    ProgressNotification = (sender, fraction) => progress(0.5f + fraction * 0.5f)
                };
                // The unzip runs on the thread pool so the UI thread stays responsive.
                // ConfigureAwait(true) resumes on the caller's context.
                bool unzipped = await Task.Run(() => zip.UnzipSkipRoot(archivePath, destination)).ConfigureAwait(true);
                if (!unzipped)
                {
                    return Failed(VSGFailReason.EnumVSGFailReason.Other, "unzip");
                }
                return new VSGInstallStatus(VSGInstallStatus.EnumVSGInstallStatus.Installed);
            }
            finally
            {
                // A temp file that cannot be deleted is left behind and does not change the
                // reported status.
                try
                {
                    File.Delete(archivePath);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Writes the archive to path; null when it is complete, otherwise the status to report
        /// (skipped on cancel, failed on a network or server error).
        /// </summary>
        private static async Task<VSGInstallStatus?> Download(string url, string path, long? expectedSize, CancellationToken token, Action<float> progress)
        {
            try
            {
                // With no timeout, a stalled transfer ends only through cancel or a transport
                // error.
                using var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
                client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", VCSServerAPI.Shared().UserAgent);
                // ResponseHeadersRead streams the body to disk instead of buffering the whole
                // archive in memory.
                using var response = await client.GetAsync(new Uri(url), HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    return Failed(VSGFailReason.EnumVSGFailReason.Server, ((int)response.StatusCode).ToString(CultureInfo.InvariantCulture));
                }
                // The total comes from Content-Length, then the listed file size, then 0. At 0 no
                // running progress is reported, only the final 1.0.
                long total = response.Content.Headers.ContentLength ?? expectedSize ?? 0;
                using var source = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
                using var target = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                var buffer = new byte[81920];
                long done = 0;
                int read;
                while ((read = await source.ReadAsync(buffer.AsMemory(0, buffer.Length), token).ConfigureAwait(false)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), token).ConfigureAwait(false);
                    done += read;
                    if (total > 0)
                    {
                        // This clamps to 1 when more bytes arrive than announced. For example, 120
                        // MB received against a 100 MB total reports 1.0, not 1.2.
                        progress(Math.Min(1.0f, (float)done / total));
                    }
                }
                progress(1.0f);
                return null;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return new VSGInstallStatus(VSGInstallStatus.EnumVSGInstallStatus.Skipped);
            }
            catch (Exception ex)
            {
                return new VSGInstallStatus(VSGInstallStatus.EnumVSGInstallStatus.Failed, FailReason(ex));
            }
        }

        private static VSGInstallStatus Failed(VSGFailReason.EnumVSGFailReason reason, string detail)
        {
            return new VSGInstallStatus(VSGInstallStatus.EnumVSGInstallStatus.Failed, new VSGFailReason(reason, detail));
        }

        /// <summary>
        /// Transport errors and timeouts count as network failures, an error status without body
        /// as a server failure, an unreadable reply as an API failure.
        /// </summary>
        public static VSGFailReason FailReason(Exception? ex)
        {
            switch (ex)
            {
                // A TaskCanceledException that reaches here is not a user cancel, so it is
                // reported as a network failure.
                case HttpRequestException:
                case TaskCanceledException:
                    return new VSGFailReason(VSGFailReason.EnumVSGFailReason.Network, ex.Message);
                case VCSHttpResponseException httpException:
                    return new VSGFailReason(VSGFailReason.EnumVSGFailReason.Server, httpException.StatusCode.ToString(CultureInfo.InvariantCulture));
                case VCSJSONParseException parseException:
                    return new VSGFailReason(VSGFailReason.EnumVSGFailReason.Api, parseException.StatusCode.ToString(CultureInfo.InvariantCulture));
                default:
                    return new VSGFailReason(VSGFailReason.EnumVSGFailReason.Other, ex?.Message ?? string.Empty);
            }
        }
    }
}
