using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelbeNor.Logic.HotFolders;
using Xunit;

namespace MelbeNor.Tests
{
    /// <summary>
    /// Folders are named as Watcher names them, with a trailing backslash that MONO_IOMAP maps.
    /// </summary>
    public class WorkerTests
    {
        [Fact]
        public void WorkingFolderIsTheTimestampAndTheFlattenedSubFolderUnderDone()
        {
            string root = TestFiles.NewFolder();
            Worker worker = new Worker();

            string sub = worker.CreateWorkingFolder(root, Path.Combine(root, "shop", "a") + "\\");
            string top = worker.CreateWorkingFolder(root, root + "\\");

            string done = Regex.Escape(root + "\\done\\");
            Assert.Matches("^" + done + @"\d{4}(-\d\d){5}_shop_a\\$", sub);
            Assert.Matches("^" + done + @"\d{4}(-\d\d){5}\\$", top);
            Assert.True(Directory.Exists(Path.Combine(root, "done", Path.GetFileName(sub.TrimEnd('\\')))));
        }

        [Fact]
        public async Task MovingFilesDeletesOnlyASourceDeeperThanTheRootAndRestoringKeepsTheWorkingFolder()
        {
            string root = TestFiles.NewFolder();
            string shop = Path.Combine(root, "shop");
            Directory.CreateDirectory(shop);
            File.WriteAllText(Path.Combine(root, "top.jpg"), "");
            File.WriteAllText(Path.Combine(shop, "a.jpg"), "");
            string work = Path.Combine(root, "done", "work");
            Worker worker = new Worker();

            worker.MoveFilesToFolder(root + "\\", work + "\\", root);
            Assert.True(File.Exists(Path.Combine(work, "top.jpg")));
            Assert.True(File.Exists(Path.Combine(shop, "a.jpg")));

            worker.MoveFilesToFolder(shop + "\\", work + "\\", root);
            Assert.True(File.Exists(Path.Combine(work, "a.jpg")));
            Assert.False(Directory.Exists(shop));
            Assert.True(Directory.Exists(root));

            Task restore = Task.Run(() => worker.MoveFilesToFolder(work + "\\", shop + "\\", null));
            Assert.Same(restore, await Task.WhenAny(restore, Task.Delay(10000)));
            Assert.True(File.Exists(Path.Combine(shop, "a.jpg")));
            Assert.True(File.Exists(Path.Combine(shop, "top.jpg")));
            Assert.True(Directory.Exists(work));
        }
    }
}
