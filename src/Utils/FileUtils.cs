/*
 * Holds file-system helpers and the two WebClient transfers the program uses. ClearDirectory and
 * the folder getters work on local paths, and PathDirBackslash gives folder paths a trailing
 * separator. DownloadFile and UploadFile show a DataTransmitProgressBar over the main window, hook
 * progress and completion handlers to the supplied WebClient, start a watchdog for the first
 * progress event and await the transfer. The handlers, the cancel callback and the watchdog all
 * write one local state string, which is returned along with the HTTP status code as text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Evdenia.Communication.DataTransmit;

namespace Evdenia.Utils
{
    internal class FileUtils
    {
        public static void ClearDirectory(string directoryName)
        {
            // An empty name returns at once, so nothing is resolved against the working directory.
            if (directoryName.Length == 0)
            {
                return;
            }

            string[] files;
            try
            {
                // Only files directly in the folder are listed, so subfolders and their contents
                // stay. A missing folder returns silently, while other errors from GetFiles are
                // not caught here.
                files = Directory.GetFiles(directoryName, "*.*");
            }
            catch (DirectoryNotFoundException)
            {
                return;
            }

            // The try wraps the whole loop, so the first failing delete stops it, leaves the
            // remaining files and shows one message box.
            try
            {
                foreach (string file in files)
                {
                    File.Delete(file);
                }
            }
            catch (ArgumentException)
            {
                WindowsFormsUtils.ShowErrorMessageBox(Properties.Strings.CantDeleteFilesInFolder + " " + Properties.Strings.ArgumentError, Properties.Strings.DeletingFilesError);
            }
            catch (IOException)
            {
                WindowsFormsUtils.ShowErrorMessageBox(Properties.Strings.CantDeleteFilesInFolder + " " + Properties.Strings.IOError, Properties.Strings.DeletingFilesError);
            }
            catch (UnauthorizedAccessException)
            {
                WindowsFormsUtils.ShowErrorMessageBox(Properties.Strings.CantDeleteFilesInFolder + " " + Properties.Strings.UnauthorizedError, Properties.Strings.DeletingFilesError);
            }
            catch (NotSupportedException)
            {
                WindowsFormsUtils.ShowErrorMessageBox(Properties.Strings.CantDeleteFilesInFolder + " " + Properties.Strings.NotSupportedOperationError, Properties.Strings.DeletingFilesError);
            }
        }

        public static string PathDirBackslash(string path)
        {
            if (path.Length == 0)
            {
                return path;
            }

            // For example, "C:\Temp" becomes "C:\Temp\" and "C:\Temp\" is returned as it is. The
            // separator is the platform's own, not a fixed backslash.
            string separator = Path.DirectorySeparatorChar.ToString();
            if (!StringUtils.EndsWith(path, separator))
            {
                return path + separator;
            }

            return path;
        }

        public static string GetDocumentsFolder()
        {
            // If GetFolderPath yields an empty string, the result stays empty because
            // PathDirBackslash leaves empty paths alone.
            return PathDirBackslash(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }

        public static string GetTemporaryFolder()
        {
            return PathDirBackslash(Path.GetTempPath());
        }

        public static async Task<Tuple<string, string>> DownloadFile(WebClient webClient, string url, string destinationFile, int timeout, bool delayedClose)
        {
            var mainWindow = (MainWindow)WindowsFormsUtils.GetMainForm();
            // The possible final values are: "ok"; "storno" after the progress bar's cancel
            // callback; "timeout" when no progress event came in time; "file_error" for an
            // UnauthorizedAccessException inside the download error; "cert_error" on a
            // TrustFailure; and "error" for other failures.
            string state = "ok";
            int httpStatusCode = 0;
            bool downloadStarted = false;

            var progressBar = new DataTransmitProgressBar(Properties.Strings.InitializingDownload___, false, ProgressBarStyle.Marquee);
            progressBar.SetCanceledCallBack(() =>
            {
                state = "storno";
                webClient.CancelAsync();
            });
            progressBar.StartProgress(mainWindow);

            Stopwatch watch = Stopwatch.StartNew();
            long lastMeasuredMillis = 0;

            webClient.DownloadProgressChanged += (sender, e) =>
            {
                if (!downloadStarted)
                {
                    downloadStarted = true;
                    progressBar.SetStatus(Properties.Strings.Downloading___);
                }

                // TotalBytesToReceive is -1 when the server sends no length, so the bar stays in
                // marquee style until a known size arrives.
                if (!progressBar.IsTotalSizeInitialized() && e.TotalBytesToReceive >= 0)
                {
                    progressBar.SetStyle(ProgressBarStyle.Blocks);
                    progressBar.SetTotal((int)e.TotalBytesToReceive);
                }

                long elapsed = watch.ElapsedMilliseconds;
                // Throttles updates to about one per 300 ms, and while lastMeasuredMillis is 0
                // every event passes. For example, with events at 120, 350 and 430 ms, 120 passes,
                // 350 is skipped as only 230 ms later, and 430 passes.
                if (elapsed - lastMeasuredMillis < 300 && lastMeasuredMillis != 0)
                {
                    return;
                }

                lastMeasuredMillis = elapsed;
                // Invoke marshals the bar update onto the main window's thread.
                mainWindow.Invoke(new Action(() => progressBar.SetProgress((int)e.BytesReceived)));
            };

            webClient.DownloadFileCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    // On success the bar is filled. With no known size, the total is set to 1 so
                    // that full progress still shows.
                    mainWindow.Invoke(new Action(() =>
                    {
                        if (!progressBar.IsTotalSizeInitialized())
                        {
                            progressBar.SetTotal(1);
                        }

                        progressBar?.SetStatus(Properties.Strings.Finished_);
                        progressBar?.SetProgress(progressBar.TotalSize);
                    }));
                    return;
                }

                // Any other exception type sets "error", whatever the state was.
                if (!(e.Error is WebException webException))
                {
                    state = "error";
                    return;
                }

                if (webException.Response != null)
                {
                    httpStatusCode = (int)((HttpWebResponse)webException.Response).StatusCode;
                }

                // A state already set by the cancel callback or the watchdog is kept, so a
                // cancellation is not reported as a plain error.
                if (state != "ok")
                {
                    return;
                }

                // An UnauthorizedAccessException inside the WebException is reported as
                // "file_error".
                if (e.Error.InnerException is UnauthorizedAccessException)
                {
                    state = "file_error";
                    return;
                }

                state = webException.Status == WebExceptionStatus.TrustFailure ? "cert_error" : "error";
            };

            var cancelToken = new CancellationTokenSource();
            // The watchdog waits timeout milliseconds and then, if no progress event has arrived,
            // marks the transfer as timed out and cancels it. A transfer that has started is never
            // stopped by it, so timeout bounds only the wait for the first event.
            _ = Task.Run(async () =>
            {
                await Task.Delay(timeout);
                if (!downloadStarted)
                {
                    state = "timeout";
                    webClient?.CancelAsync();
                }
            }, cancelToken.Token);

            try
            {
                await webClient.DownloadFileTaskAsync(new Uri(url), destinationFile);
                cancelToken.Cancel();
            }
            catch (WebException ex)
            {
                Console.WriteLine(ex.Message);
                // Only a still-ok state is overwritten, so a more specific state from the
                // handlers, the cancel callback or the watchdog is kept.
                if (state == "ok")
                {
                    state = "error";
                }
            }

            if (delayedClose)
            {
                Task closeTask = progressBar?.DelayedClose();
                if (closeTask != null)
                {
                    await closeTask;
                }
            }
            else
            {
                progressBar?.Close();
            }

            progressBar?.Dispose();
            // For example, a 404 response yields ("error", "404"), and with no HTTP response the
            // second item is empty.
            return new Tuple<string, string>(state, httpStatusCode == 0 ? "" : string.Format("{0}", httpStatusCode));
        }

        public static async Task<Tuple<string, string>> UploadFile(WebClient webClient, string sourceFile, string url, int timeout, bool delayedClose)
        {
            // A missing source file returns ("file_error", "") before any progress bar is shown.
            if (!File.Exists(sourceFile))
            {
                return new Tuple<string, string>("file_error", "");
            }

            var mainWindow = (MainWindow)WindowsFormsUtils.GetMainForm();
            string state = "ok";
            int httpStatusCode = 0;
            bool uploadStarted = false;

            // Uses the blocks style from the start, unlike the download bar.
            var progressBar = new DataTransmitProgressBar(Properties.Strings.InitializingUpload___, true, ProgressBarStyle.Blocks);
            progressBar.SetCanceledCallBack(() =>
            {
                state = "storno";
                webClient.CancelAsync();
            });
            progressBar.StartProgress(mainWindow);

            Stopwatch watch = Stopwatch.StartNew();
            long lastMeasuredMillis = 0;

            webClient.UploadProgressChanged += (sender, e) =>
            {
                if (!uploadStarted)
                {
                    uploadStarted = true;
                    progressBar.SetStatus(Properties.Strings.Uploading___);
                }

                // The total is set once, from the first event that reports a non-negative size.
                if (!progressBar.IsTotalSizeInitialized() && e.TotalBytesToSend >= 0)
                {
                    progressBar.SetTotal((int)e.TotalBytesToSend);
                }

                long elapsed = watch.ElapsedMilliseconds;
                if (elapsed - lastMeasuredMillis < 300 && lastMeasuredMillis != 0)
                {
                    return;
                }

                lastMeasuredMillis = elapsed;
                mainWindow.Invoke(new Action(() => progressBar.SetProgress((int)e.BytesSent)));
            };

            webClient.UploadFileCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    mainWindow.Invoke(new Action(() =>
                    {
                        if (!progressBar.IsTotalSizeInitialized())
                        {
                            progressBar.SetTotal(1);
                        }

                        progressBar?.SetStatus(Properties.Strings.Finished_);
                        progressBar?.SetProgress(progressBar.TotalSize);
                    }));
                    return;
                }

                if (!(e.Error is WebException webException))
                {
                    state = "error";
                    return;
                }

                if (webException.Response != null)
                {
                    httpStatusCode = (int)((HttpWebResponse)webException.Response).StatusCode;
                }

                // Unlike DownloadFile, there is no file_error case here. Apart from cancel and
                // timeout, failures end as cert_error or error.
                if (state != "ok")
                {
                    return;
                }

                state = webException.Status == WebExceptionStatus.TrustFailure ? "cert_error" : "error";
            };

            var cancelToken = new CancellationTokenSource();
            // Same watchdog as in DownloadFile: only the wait for the first upload progress event
            // is bounded.
            _ = Task.Run(async () =>
            {
                await Task.Delay(timeout);
                if (!uploadStarted)
                {
                    state = "timeout";
                    webClient?.CancelAsync();
                }
            }, cancelToken.Token);

            try
            {
                await webClient.UploadFileTaskAsync(new Uri(url), sourceFile);
                cancelToken.Cancel();
            }
            catch (WebException)
            {
                // The exception is not logged, and only a still-ok state becomes "error".
                if (state == "ok")
                {
                    state = "error";
                }
            }

            if (delayedClose)
            {
                Task closeTask = progressBar?.DelayedClose();
                if (closeTask != null)
                {
                    await closeTask;
                }
            }
            else
            {
                progressBar?.Close();
            }

            progressBar?.Dispose();
            return new Tuple<string, string>(state, httpStatusCode == 0 ? "" : string.Format("{0}", httpStatusCode));
        }
    }
}
