/*
 * Watches one hot folder's input tree on a background task and hands each folder that has gone
 * quiet to a Worker. New files, whether reported by FileSystemWatcher or found by a startup scan,
 * stamp their folder in foldersWaitingToProcess with the current time. Every 10 seconds the loop
 * hands off at most one folder whose stamp is older than processFoldersOlderThan. It runs that
 * folder on the same task, so batches run one after another. endWatching disposes the system
 * watcher and cancels the token that both the loop and the Worker check.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using MelbeNor.Logic.Settings.Data;
using MelbeNor.Logic.Notifications;

namespace MelbeNor.Logic.HotFolders
{
    public class Watcher
    {
        const int processFoldersOlderThan = 10; // v sekundách - dokážu zaručit, že pokud jsou ve složce stále parciální soubory, nezačnu generovat PDF
        private Task watcherTask;
        private Hotfolder settings;
        private INotifications notifications;
        private CancellationTokenSource cts;
        private FileSystemWatcher watcher;
        private Dictionary<string, DateTime> foldersWaitingToProcess = new Dictionary<string, DateTime>();

        public Watcher(Hotfolder settings, INotifications notifications)
        {
            cts = new CancellationTokenSource();
            this.settings = settings;
            this.notifications = notifications;
        }

        public virtual void StartWatching()
        {
            watcherTask = Task.Factory.StartNew(() => StartWatchingTask(cts.Token), cts.Token);
        }

        private void StartWatchingTask(CancellationToken ct)
        {
            // A missing input folder gets no live watching, yet the startup scan (whose errors are
            // swallowed) and the polling loop still run.
            if (Directory.Exists(settings.inputFolder))
            {
                watcher = new FileSystemWatcher();
                watcher.Path = settings.inputFolder;
                watcher.NotifyFilter = NotifyFilters.FileName;
                watcher.Filter = "*.*";
                watcher.Created += new FileSystemEventHandler(FileSystemWatcherOnChanged);
                watcher.IncludeSubdirectories = true;
                watcher.EnableRaisingEvents = true;
            }

            NotifyAllExistingFilesChangedDir(settings.inputFolder);

            while (true)
            {
                // With a 10-second poll and the 10-second age limit, a folder is picked up roughly
                // 10 to 20 seconds after its last change.
                Thread.Sleep(10000);

                if (ct.IsCancellationRequested)
                {
                    return;
                }
                CheckWaitingFolders();
            }
        }

        private void CheckWaitingFolders()
        {
            // File events stamp folders on other threads, so the folders are read from a copy
            // taken under the lock that FolderChanged holds.
            KeyValuePair<string, DateTime>[] waiting;
            lock (foldersWaitingToProcess)
                waiting = foldersWaitingToProcess.ToArray();
            foreach (var item in waiting)
            {
                if (item.Value < DateTime.Now.AddSeconds(-processFoldersOlderThan))
                {
                    var worker = new Worker();
                    // The entry is removed before processing, so files that arrive meanwhile add
                    // the folder again with a fresh stamp.
                    lock (foldersWaitingToProcess)
                        foldersWaitingToProcess.Remove(item.Key);
                    // A folder deleted while it waited, e.g. a temporary one, has nothing to process.
                    if (Directory.Exists(item.Key))
                        worker.ProcessFiles(settings, item.Key, notifications, cts.Token);
                    break; // jelikož se založky z kolekce odstarňují, nemůžu dělat foreach, proto break, v dalším kole pokračuju, až se projedou všechny
                }
            }
        }

        private void FileSystemWatcherOnChanged(object source, FileSystemEventArgs e)
        {
            FileChanged(e.FullPath);
        }

        private void FileChanged(string path)
        {
            // The trailing backslash lets the done test match files directly in done. It also lets
            // Worker append file names to this folder path when moving files back.
            string folder = Path.GetDirectoryName(path) + "\\";
            // Pokud je soubor ve složce done, nereaguj!
            if (!folder.Contains(settings.inputFolder + "\\done\\"))
            {
                // While the file cannot be opened exclusively, the folder stamp is refreshed every
                // second, so a slow copy keeps its folder from counting as quiet. This blocks the
                // calling thread until the file opens or is gone.
                while (!IsFileAccessibleOrDeleted(path))
                {
                    FolderChanged(folder);
                    Thread.Sleep(1000); // čekej, než se soubor uploadně
                }
                FolderChanged(folder); 
            }
        }

        private void FolderChanged(string folder)
        {
            lock (foldersWaitingToProcess)
            {
                if (foldersWaitingToProcess.ContainsKey(folder))
                {
                    foldersWaitingToProcess[folder] = DateTime.Now;
                }
                else
                {
                    foldersWaitingToProcess.Add(folder, DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Returns true when the file no longer exists, or when it opens for read-write with no
        /// sharing, meaning no other handle holds it. The stream is closed straight away.
        /// </summary>
        private bool IsFileAccessibleOrDeleted(string path)
        {
            //Odpověď z http://stackoverflow.com/questions/876473/is-there-a-way-to-check-if-a-file-is-in-use

            FileStream stream = null;
            try
            {
                FileInfo fileInfo = new FileInfo(path);
                if (!fileInfo.Exists)
                {
                    return true;
                }
                stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return false;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return true;
        }

        /// <summary>
        /// Queues files already present at startup, recursing into every subfolder. Files under
        /// done are reached too, but FileChanged ignores them.
        /// </summary>
        private void NotifyAllExistingFilesChangedDir(string sDir)
        {
            try
            {
                foreach (string f in Directory.GetFiles(sDir))
                {
                    FileChanged(f);
                }

                foreach (string d in Directory.GetDirectories(sDir))
                {
                    NotifyAllExistingFilesChangedDir(d);
                }
            }
            catch (System.Exception)
            {
            }
        }

        public virtual void endWatching()
        {
            if (watcher != null)
                watcher.Dispose();
            cts.Cancel();
        }
    }
}
