/*
 * Processes one quiet hot-folder subfolder from start to end on the caller's thread. It finds the
 * output settings by the hotfolder's GUID, moves the folder's top-level files into a timestamped
 * folder under done, and loads them into a Batch. When problems are found, it asks the user
 * whether to go on. Confirmed batches with usable images go to the PDF Generator, whose progress
 * updates a single notification; rejected batches have their files moved back. Every path pauses
 * two seconds before removing the notification.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows;
using MelbeNor.Logic.Notifications;
using MelbeNor.Logic.Models;
using MelbeNor.Logic.Settings.Data;
using MelbeNor.Logic.PDF.Data;
using static MelbeNor.PDF.Generator.PdfFile;

namespace MelbeNor.Logic.HotFolders
{
    public class Worker
    {
        /// <summary>
        /// Returns false only when cancellation is seen right after loading. Every other outcome,
        /// good or bad, returns true and is reported only through the notification.
        /// </summary>
        public virtual bool ProcessFiles(Hotfolder hf, string folder, INotifications notifications, CancellationToken token)
        {
            var notification = notifications.CreateNotification("");
            // If the hotfolder's output GUID is not in settings, no files are moved and only a
            // message is shown.
            if (StaticStorage.settings.outputs.ContainsKey(hf.outputSettingsGuid))
            {
                string notificationStart = notification.getResZpracovavamHf() +" \"" + hf.name + "\" (" + folder + ")";

                Output outputSettings = StaticStorage.settings.outputs[hf.outputSettingsGuid];

                notification.update(notificationStart + ": " + notification.getResPresunujiSoubory());
                // Moving the files into the done tree, which Watcher ignores, stops them from
                // triggering processing again and separates them from files that arrive later.
                string workingFolder = CreateWorkingFolder(hf.inputFolder, folder);
                MoveFilesToFolder(folder, workingFolder, hf.inputFolder);

                notification.update(notificationStart + ": " + notification.getResKontrolujiSoubory());
                Thread.Sleep(200);
                // Each progress message from LoadFiles is shown after the check status text.
                Batch batch = CreateBatch(workingFolder, outputSettings, (msg) => { notification.update(notificationStart + ": " + notification.getResKontrolujiSoubory() + " " + msg); return true; }, token);

                if (token.IsCancellationRequested)
                {
                    notification.update(notificationStart + ": " + notification.getResZruseno());
                    Thread.Sleep(2000);
                    notification.remove();
                    return false;
                }

                if (CheckBatchFiles(batch, hf.name, folder, notification))
                {
                    // A batch that passed the check may still have no usable images, for example
                    // an empty folder; that case only shows a message.
                    if (batch.allPassedImages.Count > 0)
                    {
                        notification.update(notificationStart + ": "+notification.getResGenerujiPdf());
                        Thread.Sleep(200);
                        // The PDF base name is the working folder's name, that is the timestamp
                        // plus the flattened subfolder path, placed in the hotfolder's output
                        // folder.
                        string fileForBatch = hf.outputFolder + "\\" + new DirectoryInfo(workingFolder).Name;

                        MelbeNor.PDF.Generator.Generator generator = new MelbeNor.PDF.Generator.Generator();
                        
                        System.Collections.Generic.List<string> files = null;
                        if (generator.Generate(batch, fileForBatch, ref files, (percentage, msgKey, msg) =>
                                                                        {
                                                                            var newMsg = "";
                                                                            // The key picks the lead text and msg is appended to
                                                                            // it; any other key shows msg alone.
                                                                            switch (msgKey)
                                                                            {
                                                                                case ReportableMessage.GENERATING_PDF:
                                                                                    newMsg = notification.getResGenerujiPdf();
                                                                                    break;
                                                                                case ReportableMessage.GENERATING_PAGES:
                                                                                    newMsg = notification.getResGenerujiStranky();
                                                                                    break;
                                                                            }
                                                                            newMsg += msg;
                                                                            notification.update(notificationStart + ": " + newMsg);
                                                                            return true;
                                                                        }, token))
                        {
                            notification.update(notificationStart + ": " + notification.getResPdfVygenerovano());
                        }
                        else
                        {
                            // A false result is shown as cancelled when the token is set, and
                            // otherwise as a generation failure.
                            if (!token.IsCancellationRequested)
                            {
                                notification.update(notificationStart + ": " + notification.getResNelzeVygenerovat());
                            }
                            else
                            {
                                notification.update(notificationStart + ": " + notification.getResZruseno());
                            }
                        }
                    }
                    else
                    {
                        notification.update(notificationStart + ": " + notification.getResNenalezenyFotografie());
                    }
                }
                else
                {
                    // Vrátím soubory do výchozího stavu, pokud to je možný (některé mohly být smazány)
                    MoveFilesToFolder(workingFolder, folder, null);
                    notification.update(notificationStart + ": " + notification.getResZruseno());
                }
                Thread.Sleep(2000);
                notification.remove();
            }
            else
            {
                notification.update("Hotfolder \""+hf.name+"\" "+notification.getResChybiNastaveni());
                Thread.Sleep(2000);
                notification.remove();
            }

            return true;
        }

        /// <summary>
        /// The name joins a second-resolution timestamp with the input subfolder's path relative to
        /// the root, with slashes turned into underscores and the trailing one dropped. Example:
        /// root C:\in and folder C:\in\shop\a\ give \shop\a\, then _shop_a_, then _shop_a, appended
        /// under C:\in\done\. For the root itself, \ becomes _ and is then dropped, leaving the
        /// timestamp alone.
        /// </summary>
        public virtual string CreateWorkingFolder(string rootFolder, string folder)
        {
            string folderPath = folder.Replace(rootFolder, "").Replace("/","_").Replace("\\", "_");
            if (!String.IsNullOrEmpty(folderPath) && folderPath.EndsWith("_"))
            {
                folderPath = folderPath.Substring(0, folderPath.Length - 1);
            }

            string workingFolder = rootFolder + "\\done\\" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + folderPath + "\\";
            Directory.CreateDirectory(workingFolder);
            return workingFolder;
        }

        public virtual void MoveFilesToFolder(string srcFolder, string destFolder, string baseFolder)
        {
            // Only top-level files are moved; each subfolder has its own entry in Watcher.
            string[] files = Directory.GetFiles(srcFolder);
            // Restoring moves files back into a source folder that the first move deleted.
            Directory.CreateDirectory(destFolder);

            foreach (string s in files)
            {
                var fileName = new FileInfo(s).Name;
                // The destination is built by plain concatenation, so destFolder must end with a
                // separator.
                string f = destFolder + fileName;

                // A file that still can't be moved after ten tries, e.g. because the destination
                // already holds one of that name, stays where it is.
                var success = false;
                var tries = 0;
                while (!success && tries++ < 10)
                {
                    try
                    {
                        // A file that vanished before the move counts as moved.
                        if (File.Exists(s))
                            File.Move(s, f);
                        success = true;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(100);
                    }
                }
            }

            // The source is deleted only when it lies deeper than the hotfolder root and is empty,
            // so its subfolders and any file left behind stay. Example: root C:\in and source
            // C:\in\ differ by one character, so the root is kept. A null baseFolder, as used when
            // restoring, keeps the working folder.
            if (baseFolder != null && srcFolder.Length > baseFolder.Length + 1 && !Directory.EnumerateFileSystemEntries(srcFolder).Any())
            {
                // Do not delete base folder
                Directory.Delete(srcFolder);
            }
        }

        public virtual Batch CreateBatch(string folderWithFiles, Output outputSettings, Func<string, bool> reportChange, CancellationToken token)
        {
            Batch batch = new Batch(false);
            // The first flag is true when neither licence is valid, and the second when only the
            // office licence is valid. This needs StaticStorage.loggedUser and its license to be
            // set.
            batch.loadOutputSettings(
                        outputSettings,
                        !StaticStorage.loggedUser.license.licenseValid && !StaticStorage.loggedUser.license.officeLicenseValid,
                        !StaticStorage.loggedUser.license.licenseValid && StaticStorage.loggedUser.license.officeLicenseValid
                        );
            var foundFiles = System.IO.Directory.GetFiles(folderWithFiles);
            batch.LoadFiles(foundFiles, reportChange, token);

            return batch;
        }

        public virtual bool CheckBatchFiles(Batch batch, string hfName, string originFolder, INotification notification)
        {
            // Four checks run over all files, and one file can appear in several lists. Any
            // non-empty list brings up a Yes/No prompt listing names by category, and only Yes
            // continues.
            var wrongImages = (batch.allFiles.Where(i => !i.isFileSupported())).ToList();
            var smallDpiImages = (batch.allFiles.Where(i => !i.isDpiOk())).ToList();
            var notMatchingImages = (batch.allFiles.Where(i => !i.isFormatOk())).ToList();
            var wrongLoadImages = (batch.allFiles.Where(i => !i.successfulyLoaded())).ToList();

            if (wrongImages.Count == 0 && smallDpiImages.Count == 0 && notMatchingImages.Count == 0 && wrongLoadImages.Count == 0)
            {
                return true;
            }
            else
            {
                string wrongFilesStats = "";
                if (wrongImages.Count > 0)
                {
                    wrongFilesStats += notification.getResNepodporovaneSoubory()+":\r\n" + String.Join(", ", wrongImages.Select(i => i.file.Name).ToArray()) + "\r\n\r\n";
                }
                if (smallDpiImages.Count > 0)
                {
                    wrongFilesStats += notification.getResNizkeDpi() + ":\r\n" + String.Join(", ", smallDpiImages.Select(i => i.file.Name).ToArray()) + "\r\n\r\n";
                }
                if (notMatchingImages.Count > 0)
                {
                    wrongFilesStats += notification.getResNevhodnyPS() + ":\r\n" + String.Join(", ", notMatchingImages.Select(i => i.file.Name).ToArray()) + "\r\n\r\n";
                }
                if (wrongLoadImages.Count > 0)
                {
                    wrongFilesStats += notification.getResPoskozeneNeboVelke() + ":\r\n" + String.Join(", ", wrongLoadImages.Select(i => i.file.Name).ToArray()) + "\r\n\r\n";
                }

                // The prompt heading names the original input folder rather than the working
                // folder.
                string notificationStart = "Hotfolder \"" + hfName + "\" ("+ originFolder + ")";
                var userResponse = notification.showMessage(notificationStart, wrongFilesStats + notification.getResPrejeteSiZpracovat(), MessageBoxButton.YesNo);
                return userResponse==MessageBoxResult.Yes;
            }
        }
    }
}
