/*
 * Exercises the hot-folder Watcher and Worker: how changed folders are stamped and later checked,
 * how a working folder under done is named, and how files are moved into it and back out. The
 * Watcher's handlers and waiting list are private, so Call invokes a private instance method and
 * Waiting reads foldersWaitingToProcess by reflection. Both depend on those member names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelbeNor.Logic.HotFolders;
using MelbeNor.Logic.Settings.Data;
using Xunit;

namespace MelbeNor.Tests
{
    /// <summary>
    /// Folders are named as Watcher names them, with a trailing backslash that MONO_IOMAP maps.
    /// </summary>
    public class WorkerTests
    {
        private static object Call(Watcher watcher, string method, params object[] args)
        {
            return typeof(Watcher).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(watcher, args);
        }

        private static Dictionary<string, DateTime> Waiting(Watcher watcher)
        {
            return (Dictionary<string, DateTime>)typeof(Watcher).GetField("foldersWaitingToProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(watcher);
        }

        [Fact]
        public void FoldersStampedWhileTheWaitingFoldersAreCheckedAreAllKept()
        {
            Watcher watcher = new Watcher(new Hotfolder(), null);

            // One task stamps 20000 distinct folders while this thread keeps checking the waiting
            // list, so both work on the dictionary at the same time.
            Task stamping = Task.Run(() => { for (int i = 0; i < 20000; i++) Call(watcher, "FolderChanged", "folder" + i + "\\"); });
            while (!stamping.IsCompleted)
            {
                Call(watcher, "CheckWaitingFolders");
            }
            stamping.Wait();

            // No stamp may be lost while the checks run, so all 20000 folders remain.
            Assert.Equal(20000, Waiting(watcher).Count);
        }

        [Fact]
        public async Task AFileDeletedBeforeItCouldBeOpenedStampsItsFolderAndAFolderDeletedWhileItWaitedIsDropped()
        {
            string root = TestFiles.NewFolder();
            Watcher watcher = new Watcher(new Hotfolder { inputFolder = root }, null);

            // The file does not exist, but the handler must still finish. The 10 second delay
            // turns a hang into a failed assert.
            Task changed = Task.Run(() => Call(watcher, "FileChanged", Path.Combine(root, "copy.tmp")));
            Assert.Same(changed, await Task.WhenAny(changed, Task.Delay(10000)));

            // A folder that does not exist, stamped a minute ago, is placed straight into the
            // waiting list.
            Waiting(watcher)[Path.Combine(root, "gone") + "\\"] = DateTime.Now.AddMinutes(-1);
            Call(watcher, "CheckWaitingFolders");
            // The check drops the missing folder and keeps the root, which the vanished file
            // stamped.
            Assert.Equal(new[] { root + "\\" }, Waiting(watcher).Keys);
        }

        [Fact]
        public void WorkingFolderIsTheTimestampAndTheFlattenedSubFolderUnderDone()
        {
            string root = TestFiles.NewFolder();
            Worker worker = new Worker();

            // The subfolder's path below root is flattened into the name with underscores, after a
            // timestamp.
            string sub = worker.CreateWorkingFolder(root, Path.Combine(root, "shop", "a") + "\\");
            string top = worker.CreateWorkingFolder(root, root + "\\");

            string done = Regex.Escape(root + "\\done\\");
            // The pattern expects root\done\ followed by four digits and five dash-led pairs of
            // digits, then _shop_a for the subfolder and a trailing backslash.
            Assert.Matches("^" + done + @"\d{4}(-\d\d){5}_shop_a\\$", sub);
            Assert.Matches("^" + done + @"\d{4}(-\d\d){5}\\$", top);
            Assert.True(Directory.Exists(Path.Combine(root, "done", Path.GetFileName(sub.TrimEnd('\\')))));
        }

        [Fact]
        public async Task MovingFilesDeletesOnlyAnEmptiedSourceBelowTheRootAndRestoringLeavesAFileWhoseNameIsTaken()
        {
            string root = TestFiles.NewFolder();
            string shop = Path.Combine(root, "shop");
            Directory.CreateDirectory(shop);
            File.WriteAllText(Path.Combine(root, "top.jpg"), "");
            File.WriteAllText(Path.Combine(shop, "a.jpg"), "");
            string work = Path.Combine(root, "done", "work");
            Worker worker = new Worker();

            // Moving the root's files takes only its top-level file, and the file in shop stays.
            worker.MoveFilesToFolder(root + "\\", work + "\\", root);
            Assert.True(File.Exists(Path.Combine(work, "top.jpg")));
            Assert.True(File.Exists(Path.Combine(shop, "a.jpg")));

            worker.MoveFilesToFolder(shop + "\\", work + "\\", root);
            Assert.True(File.Exists(Path.Combine(work, "a.jpg")));
            // Shop is emptied by the move and lies below root, so it is deleted, while root itself
            // remains.
            Assert.False(Directory.Exists(shop));
            Assert.True(Directory.Exists(root));

            // With a null root, the move back recreates shop with both files and leaves the
            // emptied work folder in place. The timeout guards against a hang.
            Task restore = Task.Run(() => worker.MoveFilesToFolder(work + "\\", shop + "\\", null));
            Assert.Same(restore, await Task.WhenAny(restore, Task.Delay(10000)));
            Assert.True(File.Exists(Path.Combine(shop, "a.jpg")));
            Assert.True(File.Exists(Path.Combine(shop, "top.jpg")));
            Assert.True(Directory.Exists(work));

            Directory.CreateDirectory(Path.Combine(shop, "sub"));
            worker.MoveFilesToFolder(shop + "\\", work + "\\", root);
            // A folder that still holds a subfolder is not deleted after its files leave.
            Assert.True(Directory.Exists(Path.Combine(shop, "sub")));

            File.WriteAllText(Path.Combine(shop, "a.jpg"), "arrived meanwhile");
            // a.jpg already exists in shop, so the restore keeps that file and leaves the moved
            // copy in work.
            restore = Task.Run(() => worker.MoveFilesToFolder(work + "\\", shop + "\\", null));
            Assert.Same(restore, await Task.WhenAny(restore, Task.Delay(10000)));
            Assert.Equal("arrived meanwhile", File.ReadAllText(Path.Combine(shop, "a.jpg")));
            Assert.True(File.Exists(Path.Combine(work, "a.jpg")));
        }
    }
}
