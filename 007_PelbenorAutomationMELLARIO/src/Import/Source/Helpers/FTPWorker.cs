/*
 * Queues FTP server settings and downloads them on one background task: BeginDownloadFiles
 * enqueues under a lock and starts p_Work only when no worker is running, and p_Work drains the
 * queue one server at a time. For each server p_Download lists the remote folder and copies each
 * file not yet present locally through a temporary name, collecting the count or the exception in
 * a DownloadResult. _queueCount counts servers not yet reported and is lowered before
 * FTPWorkCompleted is raised on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.Import.Settings;

namespace Pelbenor.Import.Source.Helpers
{
    /// <summary>
    /// Downloads, one server after another in the background, the files of each FTP server handed
    /// to BeginDownloadFiles into the server's LocalPath; files already there are left alone.
    /// FTPWorkCompleted is raised once per server, after QueueCount has dropped by one.
    /// </summary>
    public class FTPWorker
    {
        private readonly Queue<ImportFTPSettings> _queue = new Queue<ImportFTPSettings>();
        /// <summary>
        /// Servers queued or being downloaded; raised under the lock and lowered with Interlocked.
        /// </summary>
        private int _queueCount;
        /// <summary>
        /// True while a worker is draining the queue; read and written only under the lock on
        /// _queue, so at most one worker runs.
        /// </summary>
        private bool _working;

        public event EventHandler<DownloadResult> FTPWorkCompleted;

        /// <summary>Servers handed over and not yet reported.</summary>
        public int QueueCount => _queueCount;

        public void BeginDownloadFiles(ImportFTPSettings settings)
        {
            lock (_queue)
            {
                _queue.Enqueue(settings);
                _queueCount++;
                // A running worker will take this entry, because it checks the queue again under
                // the same lock before it stops.
                if (_working)
                    return;
                _working = true;
            }
            Task.Run(() => p_Work());
        }

        private void p_Work()
        {
            while (true)
            {
                ImportFTPSettings settings;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        // Cleared under the same lock as the emptiness check, so a concurrent
                        // enqueue either finds a worker that will take its item or sees false and
                        // starts a new one.
                        _working = false;
                        return;
                    }
                    settings = _queue.Dequeue();
                }
                var result = p_Download(settings);
                Interlocked.Decrement(ref _queueCount);
                // Raised on the background thread, so a UI handler has to move to its own thread
                // before touching controls.
                FTPWorkCompleted?.Invoke(this, result);
            }
        }

        private static DownloadResult p_Download(ImportFTPSettings settings)
        {
            var result = new DownloadResult { ServerDescription = settings.Description };
            try
            {
                // RemoteFolder "/in/" becomes "in/"; the trailing slash makes file URIs built
                // relative to this one land inside the folder instead of replacing its last
                // segment.
                var folder = new UriBuilder(Uri.UriSchemeFtp, settings.Address, settings.Port, settings.RemoteFolder.Trim('/') + "/").Uri;
                Directory.CreateDirectory(settings.LocalPath);

                var names = new List<string>();
                using (var response = p_Request(folder, settings, WebRequestMethods.Ftp.ListDirectory).GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string line;
                    // Each non-blank line of the listing is cut down to its file name, in case the
                    // server returns paths.
                    while ((line = reader.ReadLine()) != null)
                        if (line.Trim().Length > 0)
                            names.Add(Path.GetFileName(line.Trim()));
                }

                foreach (var name in names)
                {
                    var localFile = Path.Combine(settings.LocalPath, name);
                    // Files already present locally are skipped, so a later run fetches only new
                    // ones; a .part file left from an earlier run is overwritten by File.Create.
                    if (File.Exists(localFile))
                        continue;
                    // Written under another name first, so the import never sees half a file.
                    var partFile = localFile + ".part";
                    // The name is escaped so characters such as spaces or '#' stay part of the
                    // file name in the URI.
                    using (var response = p_Request(new Uri(folder, Uri.EscapeDataString(name)), settings, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                    using (var remote = response.GetResponseStream())
                    using (var local = File.Create(partFile))
                        remote.CopyTo(local);
                    File.Move(partFile, localFile);
                    // Counted only after the rename, so FileCount is completed files; an exception
                    // midway keeps the count reached so far next to the error.
                    result.FileCount++;
                }
            }
            catch (Exception ex)
            {
                result.Error = ex;
            }
            return result;
        }

        private static FtpWebRequest p_Request(Uri uri, ImportFTPSettings settings, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            // In passive mode the client opens the data connection to the server.
            request.UsePassive = true;
            // Without a user name no credentials are set and FtpWebRequest logs in anonymously.
            if (!string.IsNullOrEmpty(settings.UserName))
                request.Credentials = new NetworkCredential(settings.UserName, settings.Password);
            return request;
        }
    }
}
