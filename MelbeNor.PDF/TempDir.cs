/*
 * Gives each job its own scratch folder, with a random 32-digit hex name under a Photopose folder
 * in the user's temp directory, and deletes folders recursively. clearAllTempDirs removes the
 * Photopose folder together with every job folder inside it.
 */
using System;
using System.IO;

namespace MelbeNor.PDF
{
    public class TempDir
    {
        public String path;
        public TempDir()
        {
            path = Path.Combine(Path.GetTempPath(), "Photopose", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
        }
        public void clearTmpDir()
        {
            clearTmpDir(this.path);
        }
        public void clearTmpDir(String folder)
        {
            try
            {
                String[] dirs = Directory.GetDirectories(folder);
                for (int i = 0; i < dirs.Length; i++)
                {
                    // Subfolders are deleted first because Directory.Delete without the recursive
                    // flag fails on a folder that is not empty. Any error, such as a locked file,
                    // is swallowed and leaves that folder in place.
                    clearTmpDir(dirs[i]);
                }
                foreach (String f in Directory.GetFiles(folder))
                {                    
                    File.Delete(f);
                }
                Directory.Delete(folder);                
            }
            catch (Exception)
            {
            }
        }
        public void clearAllTempDirs()
        {
            try
            {
                clearTmpDir(Path.Combine(Path.GetTempPath(), "Photopose"));
            }
            catch (Exception)
            {
            }
        }
    }
}
